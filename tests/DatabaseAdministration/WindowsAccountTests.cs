using System;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Nordalix.Tests.DatabaseAdministration
{
	public class WindowsAccountTests
	{
		[Fact]
		public void AccountsAreFoundTiedAndSynchronized()
		{
			var database = DemoCopy.Open();
			var directory = database.ActiveDirectory;
			Console.WriteLine(string.Join(",", directory.Domains.Select(d => d.Name + d.IsDefault)));
			Console.WriteLine(directory.FindDomain("nord").Name);
			var groups = directory.FindGroups("nordalix", "crm");
			Console.WriteLine(string.Join(",", groups.Select(g => g.Account + "|" + g.DisplayName)));
			var users = directory.FindUsers("NORDALIX", "anna");
			Console.WriteLine(string.Join(",", users.Select(g => g.Account + "|" + g.Sid)));
			database.Users.Lookup("anna").WindowsAccount = users.Single();
			database.Groups.Lookup("Sales").WindowsAccount = groups.Last();
			database.Save();
			var reopened = DemoCopy.Reopen(database);
			Console.WriteLine(reopened.Users.Lookup("anna").WindowsAccount.Account);
			Console.WriteLine(reopened.Groups.Lookup("Sales").WindowsAccount.Account);
			LdcServerEdit(database);
			var changed = reopened.ActiveDirectory.SynchronizeWindowsUsers(true);
			Console.WriteLine(string.Join(",", changed.Select(g => g.Account + "|" + g.DisplayName)));
			Console.WriteLine(reopened.Users.Lookup("olle").WindowsAccount.Account);
			Console.WriteLine(database.WindowsGroup == null);
			Assert.Throws<Nordalix.Database.Administration.Core.DomainDoesNotSupportUserSearchException>(() => directory.FindUsers("BRANCH", ""));
		}

		private static void LdcServerEdit(Nordalix.Database.Administration.Full.Database database)
		{
			Nordalix.LdcComponent.LdcServer.Run(root => Nordalix.LdcComponent.LdcServer.FindDatabase(root, database.Name).Element("database").Elements("user")
				.Single(u => (string)u.Attribute("username") == "olle").SetAttributeValue("sid", "S-1-5-21-3623811015-3361044348-30300820-1104"));
		}
	}
}
