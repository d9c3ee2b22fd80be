/*
 * Builds a throwaway folder of XML files and opens an administration Database over it through
 * DatabaseSnapshotConnection instead of a live server. The folder is deleted right after Open and
 * before any assertion, so everything checked must already have been loaded. The open database
 * reports the name, server and timestamp from the files, has no settings and rejects Save. If any
 * file is missing, the connection constructor throws.
 */
using System;
using System.IO;
using System.Linq;
using DatabaseSnapshotConnection = Nordalix.Database.Administration.Full.DatabaseSnapshotConnection;
using Nordalix.Database.Administration.Core;
using Xunit;
using AdminDatabase = Nordalix.Database.Administration.Full.Database;

namespace Nordalix.Tests.DatabaseAdministration
{
	/// <summary>004's read-only open from a snapshot folder.</summary>
	public class SnapshotTests
	{
		// A snapshot folder: the component's answers saved one per file (layout in the README, 004).
		private static string WriteSnapshot()
		{
			// A GUID in the folder name keeps repeated or parallel runs from sharing files.
			string folder = Path.Combine(Path.GetTempPath(), "dbadmin-snapshot-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			// Describes the attributes of each kind of item and the single field type that the
			// field in database.xml uses.
			File.WriteAllText(Path.Combine(folder, "attributestructure.xml"), @"<attributestructure>
  <table><attribute name='idtable' datatype='3' increation='1' updateable='0' /><attribute name='name' datatype='202' increation='1' updateable='0' /></table>
  <field fieldtype='1'><attribute name='idfield' datatype='3' increation='1' updateable='0' /><attribute name='name' datatype='202' increation='1' updateable='0' /></field>
  <fieldtype idfieldtype='1' name='string' active='1' creatable='1' />
  <user><attribute name='iduser' datatype='3' increation='1' updateable='0' /><attribute name='username' datatype='202' increation='1' /></user>
</attributestructure>");
			// The timestamp attribute here becomes database.Timestamp, read back as the string
			// "7".
			File.WriteAllText(Path.Combine(folder, "database.xml"), @"<database timestamp='7'>
  <language languagecode='en' active='1' default='1' />
  <table idtable='1001' name='company'><field idfield='1001' idtable='1001' fieldtype='1' name='name' /></table>
  <user iduser='1' username='admin' />
</database>");
			File.WriteAllText(Path.Combine(folder, "files.xml"), "<files />");
			File.WriteAllText(Path.Combine(folder, "templates.xml"), "<databasetemplatestructure><table name='order' iscreatable='1' /></databasetemplatestructure>");
			// Supplies the name and server that the opened database reports.
			File.WriteAllText(Path.Combine(folder, "owner.xml"), "<xml><database name='offline' datasource='127.0.0.1' /></xml>");
			return folder;
		}

		[Fact]
		public void SnapshotOpensReadOnly()
		{
			string folder = WriteSnapshot();
			var database = new AdminDatabase(new DatabaseSnapshotConnection(folder));
			// Any username with an empty password is accepted for a snapshot.
			database.Open("anyone", "");
			// Deleting the folder before the assertions shows that Open has already read
			// everything.
			Directory.Delete(folder, true);

			Assert.True(database.IsOpen);
			Assert.Equal(new[] { "offline", "127.0.0.1", "7" }, new[] { database.Name, database.Server, database.Timestamp });
			Assert.Equal("company", database.Tables.ToArray().Single().Name);
			Assert.Equal("name", database.Tables.ToArray().Single().Fields.ToArray().Single().Name);
			Assert.Equal("admin", database.Users.ToArray().Single().Username);
			Assert.Equal("order", database.Templates.GetTemplates(true).Single().Name);
			Assert.Null(database.Settings);
			Assert.Throws<NotSupportedException>(() => database.Save());
		}

		[Fact]
		public void ASnapshotNeedsAllItsFiles()
		{
			string folder = WriteSnapshot();
			File.Delete(Path.Combine(folder, "files.xml"));
			// Removing files.xml alone makes the constructor fail, before Open is ever reached.
			Assert.Throws<DatabaseSnapshotFileDoesNotExistException>(() => new DatabaseSnapshotConnection(folder));
			Directory.Delete(folder, true);
		}
	}
}
