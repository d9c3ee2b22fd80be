/*
 * Unsubscribe dispatcher contract that queries tables, offers batch begin and end hooks, and
 * unsubscribes record batches.
 */
using Nordalix.Satsuma.Client;
using Nordalix.Satsuma.Data;

namespace Nordalix.Satsuma.Par
{
	public interface IUnsubscribeDispatcher : IParDispatcher, IClientDispatcher
	{
		string UnsubscriptionRecords { get; }

		void BeginBatch();

		void EndBatch();

		string GetRecords(TableType type, string query);

		void Unsubscribe(XmlRecords<CrmXmlRecord> records);
	}
}
