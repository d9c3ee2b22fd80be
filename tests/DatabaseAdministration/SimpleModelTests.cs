using System;
using System.Linq;
using System.Xml.Linq;
using Nordalix.Database.Administration.Core;
using Xunit;

namespace Nordalix.Tests.DatabaseAdministration
{
	public class SimpleModelTests
	{
		[Fact]
		public void DetachedCopiesAreChangedMergedAndSaved()
		{
			var database = DemoCopy.Open();
			var simple = database.SimpleDatabase;

			var company = simple.GetTable("company");
			Console.WriteLine(company.State + " " + company.TableOrder);
			company.TableOrder = 5;
			Console.WriteLine(company.State);

			var table = simple.RequestNewTable();
			Console.WriteLine(table.Id + " " + table.State);
			table.Name = "orders";
			table.DisplayName["en"] = "Order";
			table.DisplayNamePlural["en"] = "Orders";

			var user = simple.RequestNewUser();
			user.Username = "kim";
			user.Fullname = "Kim Ek";
			user.Password = "kim-pw";

			var group = simple.GetGroup("Sales");
			Console.WriteLine(string.Join(",", group.Users));
			group.AddMember(user);

			simple.Merge(new SimpleItem[] { company, table, user, group });
			Console.WriteLine(database.Batch.Xml);
			simple.Save();
			var state = DemoCopy.State(database).Element("database");
			Console.WriteLine(string.Join("\n", state.Elements("table").Select(t => new XElement(t.Name, t.Attributes()).ToString())));
			Console.WriteLine(string.Join("\n", state.Elements("user").Select(t => t.ToString())));
			Console.WriteLine(string.Join("\n", state.Elements("group").Select(t => t.ToString())));
		}
	}
}
