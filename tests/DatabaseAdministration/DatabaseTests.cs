/*
 * Checks server-level and database-level administration. The tests list, create, activate and
 * delete databases, and open one by password, by Windows account or by a resumed session id. They
 * also read and write settings and switch languages. Each test that changes state creates its own
 * database under a name of its own through Admin.Create, because the server keeps that state for
 * the life of the test process.
 */
using System;
using System.Linq;
using Nordalix.Database.Administration.Core;
using Nordalix.Database.Administration.Full;
using Xunit;
using AdminDatabase = Nordalix.Database.Administration.Full.Database;

namespace Nordalix.Tests.DatabaseAdministration
{
	/// <summary>004's server and database jobs (1-3, 7) against the data component's stand-in.</summary>
	public class DatabaseTests
	{
		[Fact]
		public void DatabasesAreListedCreatedActivatedAndDeleted()
		{
			var databases = new Databases(Admin.Server);
			Assert.NotNull(databases.Lookup("demo"));
			// Five languages in this fixed order; a new create request defaults its collation
			// field to "en".
			Assert.Equal(new[] { "en", "sv", "no", "da", "fi" }, databases.Languages.ToArray().Select(l => l.Code).ToArray());
			Assert.Equal("en", databases.CreateDatabaseRequest().Collation);
			int count = databases.Count;

			// The hyphen in the name becomes an underscore in InitialCatalog, and language "sv"
			// selects the Finnish_Swedish_CI_AS collation.
			AdminDatabase created = databases.Add("dbadmin-created", Admin.Server, null, "sv");
			Assert.Equal(count + 1, databases.Count);
			Assert.Equal("dbadmin_created", created.InitialCatalog);
			Assert.Equal("Finnish_Swedish_CI_AS", created.Collation);
			databases.ActivateDatabase("dbadmin-created");
			// Activating a name the server does not have throws ActivateServerException.
			Assert.Throws<ActivateServerException>(() => databases.ActivateDatabase("dbadmin-missing"));

			databases.Delete("dbadmin-created", true);
			Assert.Equal(count, databases.Count);
			Assert.Null(databases.Lookup("dbadmin-created"));
			// A fresh Databases also misses it, so the delete reached the server and not only this
			// instance's list.
			Assert.Null(new Databases(Admin.Server).Lookup("dbadmin-created"));
		}

		[Fact]
		public void AddingADatabaseSetsTheAdministratorPassword()
		{
			AdminDatabase database = Admin.Create("dbadmin-password");
			Assert.True(database.IsOpen);
			// After Create set "admin-pw", an empty password is refused.
			Assert.Throws<DatabaseLoginException>(() => Admin.Open("dbadmin-password", "admin", ""));
		}

		[Fact]
		public void DatabaseOpensByPasswordWindowsAccountAndSessionId()
		{
			AdminDatabase database = Admin.Create("dbadmin-open");
			User user = database.Users.Add("windows");
			// Mapping the user to the current Environment.UserName is what lets the argument-less
			// Open below succeed.
			user.SetAttribute("windowsaccount", Environment.UserName);
			database.Save();

			var windows = new AdminDatabase(Admin.Server, "dbadmin-open");
			windows.Open();
			Assert.True(windows.IsOpen);
			var resumed = new AdminDatabase(Admin.Server, "dbadmin-open");
			resumed.OpenUsingSessionId(windows.SessionId);
			Assert.Equal(database.Tables.Count, resumed.Tables.Count);
			// Closing the resumed instance leaves the one it resumed from open.
			resumed.Close();
			Assert.False(resumed.IsOpen);
			Assert.True(windows.IsOpen);
			windows.Close();
			Assert.False(windows.IsOpen);
			Assert.Throws<DatabaseLoginException>(() => Admin.Open("dbadmin-open", "windows", "wrong"));
			// The demo database has no user with this account, so Open without arguments fails
			// authentication.
			Assert.Throws<DatabaseAuthenticationException>(() => new AdminDatabase(Admin.Server, "demo").Open());

			// Refresh(true) re-reads the users, and the one added before Save is still found by
			// its id.
			database.Refresh(true);
			Assert.Equal("windows", database.Users.Lookup(user.Id).Username);
		}

		[Fact]
		public void SettingsAreReadAndWrittenAndAReadOnlyOneIsRefused()
		{
			AdminDatabase database = Admin.Create("dbadmin-settings");
			Assert.Equal(Admin.Server, database.DataSource);
			Assert.Equal(1810, database.Version);
			Assert.True(database.IsWindowsLoginAllowed);
			Assert.Equal("1", database.Settings.GetSetting("sys_login_lime", "?"));

			// No Save follows these setters, yet the reopened database sees both values, so they
			// take effect at once.
			database.IsWindowsLoginAllowed = false;
			database.UpdateOnChangedRelations = false;
			// A read-only setting is refused with SettingIsNotWriteableException.
			Assert.Throws<SettingIsNotWriteableException>(() => database.Settings.SetSetting("sys_collation", "Latin1_General_CI_AS"));

			AdminDatabase again = Admin.Open("dbadmin-settings", "admin", "admin-pw");
			Assert.False(again.IsWindowsLoginAllowed);
			Assert.False(again.UpdateOnChangedRelations);
			Assert.Equal("Latin1_General_CI_AS", again.Settings.GetSetting("sys_collation", "?"));
		}

		[Fact]
		public void LanguagesAreActivatedAndTheDefaultIsSet()
		{
			AdminDatabase database = Admin.Create("dbadmin-languages");
			database.SetLanguages(new[] { "en", "sv", "fi" }, "sv");
			Assert.Equal("sv", database.DefaultLanguage);
			// Sorted first, since the order of ActiveLanguages is not relied on.
			Assert.Equal(new[] { "en", "fi", "sv" }, database.Languages.ActiveLanguages.Select(l => l.Code).OrderBy(c => c).ToArray());

			database.SetLanguages(new[] { "en" }, "en");
			Assert.Equal("en", database.DefaultLanguage);
			Assert.Equal(new[] { "en" }, database.Languages.ActiveLanguages.Select(l => l.Code).ToArray());
			// An empty active list, or a default outside the active ones, is refused with its own
			// exception.
			Assert.Throws<ActiveLanguageRequiredException>(() => database.SetLanguages(new string[0], string.Empty));
			Assert.Throws<DefaultLanguageRequiredException>(() => database.SetLanguages(new[] { "en", "sv" }, "de"));
		}
	}
}
