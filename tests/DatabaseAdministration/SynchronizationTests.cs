/*
 * Covers synchronization filters, their per-table query conditions and parent-table priorities,
 * and the synchronization clients with their transaction history. Changes are made on one Database
 * object, saved, and read back through a fresh DemoCopy.Reopen, so each step checks what the
 * previous save wrote. The client test seeds its own syncclient and synctransaction rows through
 * DemoCopy.Open. It then edits the server's data directly with LdcServer.Run to show that Refresh
 * picks the edit up.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Nordalix.Database.Administration.Simple;
using Xunit;

namespace Nordalix.Tests.DatabaseAdministration
{
	/// <summary>004's synchronization filters and clients: stored procedures of the stand-in
	/// (stubs/LdcComponent/src/Procedures.Sync.cs).</summary>
	public class SynchronizationTests
	{
		[Fact]
		public void FiltersAndTheirConditionsAreAddedReadChangedAndDeleted()
		{
			var database = DemoCopy.Open();
			var filter = database.SynchronizationFilters.Add("Mobile");
			filter.SetParentTable("company");
			// The user's syncfilter attribute holds the filter's id. Deleting the filter later
			// resets it to 0.
			database.Users.Lookup("anna").SetAttribute("syncfilter", filter.Id);
			database.Save();

			var reopened = DemoCopy.Reopen(database);
			var read = reopened.SynchronizationFilters.Lookup("Mobile");
			Assert.Equal(filter.Id, reopened.Users.Lookup("anna").GetAttribute("syncfilter", 0));
			Assert.Equal("company", read.ParentTable.Name);
			// With company as the parent, company becomes the active parent of person through the
			// relation between the two tables.
			Assert.Equal(new[] { "company" }, read.Tables.Lookup("person").Parents.ActiveParents.Select(p => p.ParentTable.Name).ToArray());
			read.Name = "Field staff";
			var condition = new SynchronizationQueryCondition { Operator = "=", Type2 = "string", Value2 = "Lund" };
			// Value1 names a field by type and name. ToString later renders the condition as that
			// name, the operator and Value2.
			condition.SetValue1("field", "city");
			read.Tables.Lookup("company").Query.Conditions.Add(condition);
			reopened.Save();

			var third = DemoCopy.Reopen(database);
			Assert.Equal(new[] { "Field staff" }, third.SimpleDatabase.SynchronizationFilterNames);
			var changed = third.SynchronizationFilters.Lookup("Field staff");
			Assert.Equal("city = Lund", changed.Tables.Lookup("company").Query.Conditions[0].ToString());
			Assert.Equal("field", changed.Tables.Lookup("company").Query.Conditions[0].Type1);
			// Changing Value2 on a loaded condition is enough for the next Save to write the
			// filter.
			changed.Tables.Lookup("company").Query.Conditions[0].Value2 = "LUND";
			third.Save();
			Assert.Equal("city = LUND", DemoCopy.Reopen(database).SynchronizationFilters.Lookup("Field staff").Tables.Lookup("company").Query.Conditions[0].ToString());
			// Deleting the filter also clears the syncfilter attribute of the user that pointed to
			// it, as the last assertion shows.
			changed.Delete();
			third.Save();
			Assert.Empty(DemoCopy.Reopen(database).SimpleDatabase.SynchronizationFilterNames);
			Assert.Equal(0, DemoCopy.Reopen(database).Users.Lookup("anna").GetAttribute("syncfilter", 0));
		}

		[Fact]
		public void AParentTableOrdersTheTablesItsRelationsReach()
		{
			var filter = DemoCopy.Open().SynchronizationFilters.Add("Rules");
			filter.SetParentTable("company");
			// With company as the parent, company gets priority 1 and person, one relation away,
			// gets priority 2, which makes two levels.
			Assert.Equal(new[] { 1, 2 }, new[] { filter.Tables.Lookup("company").Priority, filter.Tables.Lookup("person").Priority });
			Assert.Equal(2, filter.PriorityLevels);

			filter.SetParentTable("person");
			// With person as the parent, person gets priority 1. Company is not reached from
			// person, so it drops to 0 and only one level remains.
			Assert.Equal(new[] { 0, 1 }, new[] { filter.Tables.Lookup("company").Priority, filter.Tables.Lookup("person").Priority });
			Assert.Equal(1, filter.PriorityLevels);

			filter.SetParentTable(null);
			Assert.Equal(0, filter.PriorityLevels);
			// No table named order exists in this copy, so it cannot be made the parent.
			Assert.Throws<ArgumentException>(() => filter.SetParentTable("order"));
		}

		[Fact]
		public void ClientsAreListedAndRemovedAndTheirHistoryRead()
		{
			var database = DemoCopy.Open(
				XElement.Parse("<syncclient idsyncclient='1' syncclientid='LAPTOP-7' username='anna' computername='LAPTOP7' fullname='Anna Berg' inactive='0' increment='2' seed='1000' lastsyncbegin='2026-03-01T08:00:00' lastsyncend='2026-03-01T08:02:00' lastsyncstatus='0'><table name='company' records='2' /></syncclient>"),
				new XElement("synctransaction", new XAttribute("syncclientid", "LAPTOP-7"), new XAttribute("date", DateTime.Now.AddDays(-1)), new XAttribute("records", 3)),
				new XElement("synctransaction", new XAttribute("syncclientid", "LAPTOP-7"), new XAttribute("date", DateTime.Now.AddDays(-40)), new XAttribute("records", 5)));

			// The lookup by client id ignores case: the row was stored in upper case.
			var client = database.SynchronizationClients.Lookup("laptop-7");
			Assert.Equal(new object[] { "anna", new DateTime(2026, 3, 1, 8, 2, 0), 1000 }, new object[] { client.User.Username, client.LastSyncEnd, client.Seed });
			Assert.Equal("2", (string)database.GetOfflineDatabaseDetails("LAPTOP-7").Element("details").Element("table").Attribute("records"));
			// Only the transaction from one day ago falls within the 30-day window. The one from
			// 40 days ago is left out.
			Assert.Equal(new[] { "3" }, database.GetSynchronizationTransactionLog(30).Elements("synctransaction").Select(t => (string)t.Attribute("records")).ToArray());
			// An unknown client gives an empty details element rather than an error.
			Assert.Empty(database.GetOfflineDatabaseDetails("NO-SUCH").Elements());
			// Changes the stored status behind the open Database, so only a reload can show it.
			Nordalix.LdcComponent.LdcServer.Run(root => Nordalix.LdcComponent.LdcServer.FindDatabase(root, database.Name).Element("data").Element("syncclient").SetAttributeValue("lastsyncstatus", "3"));
			database.Refresh(false);
			// The client object fetched earlier shows the new status, so Refresh updates the
			// loaded items in place.
			Assert.Equal(3, client.LastSyncStatus);

			client.Delete();
			database.Save();
			// Deleting the only client and saving leaves none.
			Assert.Equal(0, DemoCopy.Reopen(database).SynchronizationClients.Count);
		}
	}
}
