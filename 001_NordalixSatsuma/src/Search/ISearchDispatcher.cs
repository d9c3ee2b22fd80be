using System.Collections.Generic;
using Nordalix.Satsuma.Client;
using Nordalix.Satsuma.Data;

namespace Nordalix.Satsuma.Search
{
	public interface ISearchDispatcher : IClientDispatcher
	{
		bool AllowDuplicates { get; }
		bool AllowMultiSelect { get; }
		bool AllowPersonSearches { get; }
		CrmXmlRecord CurrentCrmRecord { get; }
		SearchMode Mode { get; }
		SearchSelectMode SelectMode { get; }
		void BeginBatch();
		string CreateCompany();
		string CreateCompany(string parId);
		string CreatePerson(string idcompany);
		string CreatePerson(string idcompany, string parId);
		void EndBatch();
		string GetRecords(TableType type, string conditions);
		List<CrmXmlRecord> HandleInvalidRecords(List<CrmXmlRecord> records);
		string GetXmlSafeParFieldNameForEasy(ConfigField parField);
		void Update(XmlRecords<CrmXmlRecord> records);

		/// <summary>
		/// Returns a collection of person CrmXmlRecords (most likely an empty
		/// one) whether the record on which you are currently located in the
		/// CRM is a company or from a registration with more than one person.
		/// </summary>
		/// <returns>
		/// A collection of <see cref="CrmXmlRecord"/> records.
		/// </returns>
		/// <remarks>
		/// The collection is most likely empty, but if you for example have
		/// selected an invoice registration that is based on the persons
		/// table, you may get a collection with multiple records.
		/// </remarks>
		XmlRecords<CrmXmlRecord> GetPeopleFromCartItem(CartItem item, CrmXmlRecord currentRecord);
	}
}
