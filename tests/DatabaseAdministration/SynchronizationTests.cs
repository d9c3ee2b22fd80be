using System;
using System.Linq;
using System.Xml.Linq;
using Nordalix.Database.Administration.Simple;
using Xunit;

namespace Nordalix.Tests.DatabaseAdministration
{
	public class SynchronizationTests
	{
		[Fact]
		public void FilterIsAddedReadChangedAndDeleted()
		{
			var database = DemoCopy.Open();
			var filter = database.SynchronizationFilters.Add("Mobile");
			filter.SetParentTable("company");
			database.Save();
			Assert.True(filter.Id > 0);

			var reopened = DemoCopy.Reopen(database);
			var read = reopened.SynchronizationFilters.Lookup("Mobile");
			Assert.Equal("company", read.ParentTable.Name);
			Assert.Equal(2, read.PriorityLevels);
			read.Name = "Field staff";
			var condition = new SynchronizationQueryCondition();
			condition.SetValue1("field", "city");
			condition.Operator = "=";
			condition.Type2 = "string";
			condition.Value2 = "Lund";
			read.Tables.Lookup("company").Query.Conditions.Add(condition);
			reopened.Save();
			Console.WriteLine(DemoCopy.State(database).Element("data"));

			var third = DemoCopy.Reopen(database);
			Console.WriteLine(string.Join(",", third.SimpleDatabase.SynchronizationFilterNames));
			var changed = third.SynchronizationFilters.Lookup("Field staff");
			Console.WriteLine(changed.Tables.Lookup("company").Query.Conditions.Count);
			changed.Delete();
			third.Save();
			Console.WriteLine(DemoCopy.State(database).Element("data"));
		}
	}
}
namespace Nordalix.Tests.DatabaseAdministration
{
	public class SynchronizationClientTests
	{
		[Fact]
		public void ClientsAreListedAndRemoved()
		{
			var database = DemoCopy.Open(
				XElement.Parse("<syncclient idsyncclient='1' syncclientid='LAPTOP-7' username='anna' computername='LAPTOP7' fullname='Anna Berg' inactive='0' increment='2' seed='1000' lastsyncbegin='2026-03-01T08:00:00' lastsyncend='2026-03-01T08:02:00' lastsyncstatus='0'><table name='company' records='2' /></syncclient>"),
				new XElement("synctransaction", new XAttribute("syncclientid", "LAPTOP-7"), new XAttribute("date", DateTime.Now.AddDays(-1)), new XAttribute("records", 3)),
				new XElement("synctransaction", new XAttribute("syncclientid", "LAPTOP-7"), new XAttribute("date", DateTime.Now.AddDays(-40)), new XAttribute("records", 5)));
			var client = database.SynchronizationClients.Lookup("laptop-7");
			Console.WriteLine(client.UserName + " " + client.User + " " + client.LastSyncEnd + " " + client.Seed);
			Console.WriteLine(database.GetOfflineDatabaseDetails("LAPTOP-7"));
			Console.WriteLine(database.GetSynchronizationTransactionLog(30));
			client.Delete();
			database.Save();
			Console.WriteLine(database.SynchronizationClients.Count);
			Console.WriteLine(DemoCopy.State(database).Element("data"));
		}
	}
}
