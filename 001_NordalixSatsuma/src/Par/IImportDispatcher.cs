/*
 * Import dispatcher contract that exposes the batch size, target database, and import and history
 * folders.
 */
using Nordalix.Satsuma.Client;
using Nordalix.Satsuma.Data;

namespace Nordalix.Satsuma.Par
{
	public interface IImportDispatcher : IParDispatcher, IClientDispatcher
	{
		int BatchSize { get; }
		IDatabase Database { get; }
		string ImportFolder { get; }
		string ImportHistoryFolder { get; }
		bool SilentImport { get; }
		bool SupportsMultipleDatabases { get; }

		/// <summary>
		/// Queries one table by a query string and returns the matching records as a string; other
		/// members hand batches of CRM records over to be updated, unregistered or turned into
		/// history.
		/// </summary>
		string GetRecords(TableType type, string query);

		void UpdateConfig(bool validate);

		void BrowseDatabases();

		void Configure();

		void Unregister(XmlRecords<CrmXmlRecord> records);

		void Update(XmlRecords<CrmXmlRecord> records);

		void CreateHistory(XmlRecords<CrmXmlRecord> records, TableType targetType);
	}
}
