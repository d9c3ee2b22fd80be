using System;
using System.Xml.Linq;
using Nordalix.LdcComponent;
using AdminDatabase = Nordalix.Database.Administration.Full.Database;

namespace Nordalix.Tests.DatabaseAdministration
{
	/// <summary>A copy of the stand-in's demo database as data/ldc.xml has it, under a name of its own, so each test
	/// changes only its own.</summary>
	internal static class DemoCopy
	{
		/// <summary>Registers the copy (with <paramref name="data"/> added to its records) and opens it as admin.</summary>
		public static AdminDatabase Open(params XElement[] data)
		{
			string name = "demo-" + Guid.NewGuid().ToString("N");
			XElement copy = LdcServer.FindDatabase(LdcServer.LoadData("ldc.xml"), "demo");

			copy.SetAttributeValue("name", name);
			copy.Element("data").Add(data);
			LdcServer.Run(root => root.Add(copy));
			var database = new AdminDatabase("127.0.0.1", name);
			database.Open("admin", "admin-pw");
			return database;
		}

		/// <summary>The same database opened anew, as a second admin tool would.</summary>
		public static AdminDatabase Reopen(AdminDatabase database)
		{
			var again = new AdminDatabase("127.0.0.1", database.Name);
			again.Open("admin", "admin-pw");
			return again;
		}

		/// <summary>The copy's element in the stand-in's state (a snapshot of it).</summary>
		public static XElement State(AdminDatabase database)
		{
			return LdcServer.Run(root => new XElement(LdcServer.FindDatabase(root, database.Name)));
		}
	}
}
