/*
 * Covers Windows accounts through database.ActiveDirectory: listing domains, finding groups and
 * users by partial name, and linking them to a user, a group and the database itself. It also
 * synchronizes a user after its SID has been changed directly in the server's data. Domain names
 * are matched without regard to case, and each domain allows only the searches it supports.
 */
using System.Linq;
using Nordalix.Database.Administration.Core;
using Nordalix.LdcComponent;
using Xunit;

namespace Nordalix.Tests.DatabaseAdministration
{
	/// <summary>004's Windows accounts: the stand-in answers from
	/// stubs/LdcComponent/data/directory.xml.</summary>
	public class WindowsAccountTests
	{
		private const string OlleSid = "S-1-5-21-3623811015-3361044348-30300820-1104";

		[Fact]
		public void AccountsAreFoundTiedToUsersAndGroupsAndSynchronized()
		{
			var database = DemoCopy.Open();
			var directory = database.ActiveDirectory;
			Assert.Equal(new[] { "NORDALIX", "BRANCH" }, directory.Domains.Select(d => d.Name).ToArray());
			Assert.True(directory.FindDomain("nord").IsDefault);
			WindowsGroup[] groups = directory.FindGroups("nordalix", "crm");
			// The text crm matches both groups whose names begin with it.
			Assert.Equal(new[] { "NORDALIX\\crm-admins", "NORDALIX\\crm-sales" }, groups.Select(g => g.Account).ToArray());
			WindowsUser anna = directory.FindUsers("NORDALIX", "berg").Single();
			database.Users.Lookup("anna").WindowsAccount = anna;
			database.Groups.Lookup("Sales").WindowsAccount = groups[1];
			// The first group becomes the database's own Windows group, apart from the account
			// linked to the Sales group.
			database.SetWindowsGroup(groups[0]);
			database.Save();

			var reopened = DemoCopy.Reopen(database);
			Assert.Equal("NORDALIX\\anna", reopened.Users.Lookup("anna").WindowsAccount.Account);
			Assert.Equal("NORDALIX\\crm-sales", reopened.Groups.Lookup("Sales").WindowsAccount.Account);
			// The database's group is named by the local LookupAccountSid (Windows only), which knows no such SID.
			Assert.Equal(new[] { groups[0].Sid, groups[0].Sid, "" }, new[] { reopened.WindowsGroup.Sid, reopened.WindowsGroup.AccountName, reopened.WindowsGroup.Domain });

			// Writes the SID straight into the stored user row, outside the API, so that the next
			// synchronization has a change to pick up.
			LdcServer.Run(root => LdcServer.FindDatabase(root, database.Name).Element("database").Elements("user")
				.Single(u => (string)u.Attribute("username") == "olle").SetAttributeValue("sid", OlleSid));
			// Returns the users whose Windows account was updated. The second call, with false,
			// finds nothing.
			WindowsUser[] changed = reopened.ActiveDirectory.SynchronizeWindowsUsers(true);
			Assert.Equal(new[] { "NORDALIX\\olle" }, changed.Select(u => u.Account).ToArray());
			Assert.Equal("NORDALIX\\olle", reopened.Users.Lookup("olle").WindowsAccount.Account);
			Assert.Empty(reopened.ActiveDirectory.SynchronizeWindowsUsers(false));
		}

		[Fact]
		public void ADomainIsSearchedOnlyForWhatItAllows()
		{
			var directory = DemoCopy.Open().ActiveDirectory;
			// The branch domain allows a group search, where * matches its one group, but not a
			// user search.
			Assert.Equal("bergen", directory.FindGroups("branch", "*").Single().AccountName);
			Assert.Throws<DomainDoesNotSupportUserSearchException>(() => directory.FindUsers("branch", "*"));
			Assert.Throws<DomainDoesNotExistException>(() => directory.FindGroups("elsewhere", "*"));
			// A user search with no match returns an empty result rather than throwing.
			Assert.Empty(directory.FindUsers("nordalix", "nobody"));
		}
	}
}
