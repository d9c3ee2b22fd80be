using Nordalix.Database.Administration.Full;
using AdminDatabase = Nordalix.Database.Administration.Full.Database;

namespace Nordalix.Tests.DatabaseAdministration
{
	/// <summary>Databases of the data component's stand-in (in process) for 004's tests: the demo database, or a new
	/// one per test (the state lives as long as the test process).</summary>
	internal static class Admin
	{
		public const string Server = "127.0.0.1";

		/// <summary>Creates the database through Databases.Add (administrator password "admin-pw") and opens it as admin.</summary>
		public static AdminDatabase Create(string name)
		{
			var request = new Databases(Server).CreateDatabaseRequest();
			request.Name = name;
			request.DataSource = Server;
			request.AdminPassword = "admin-pw";
			request.SetActiveLanguages(new[] { "en", "sv" });
			new Databases(Server).Add(request);
			return Open(name, "admin", "admin-pw");
		}

		public static AdminDatabase Open(string name, string user, string password)
		{
			var database = new AdminDatabase(Server, name);
			database.Open(user, password);
			return database;
		}
	}
}
