/*
 * Checks that items saved through one opened database are what a second, freshly opened instance
 * reads back. The items covered are system files, document templates, reports, filters, views,
 * table icons and option queries. Each test opens its own copy of the demo database through
 * DemoCopy. Every check runs on a reopened instance, so a value held only in memory cannot pass.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using File = System.IO.File;

namespace Nordalix.Tests.DatabaseAdministration
{
	/// <summary>004's system files and documents, kept by the stand-in's file store.</summary>
	public class FileTests
	{
		[Fact]
		public void SystemFilesAndDocumentsAreSavedReadRenamedAndDeleted()
		{
			var database = DemoCopy.Open();
			// A new copy already has its VBA and settings files under the names asserted here.
			Assert.Equal(new[] { "VBA 10.0", "Settings" }, new[] { database.VbaFile.GetAttribute("name"), database.SettingsFile.GetAttribute("name") });
			database.VbaFile.Data = Encoding.UTF8.GetBytes("Sub Main()\nEnd Sub");
			database.ActionpadsFile.Data = Encoding.UTF8.GetBytes("<actionpads/>");
			database.SettingsFile.Data = Encoding.UTF8.GetBytes("[settings]");
			var offer = database.DocumentTemplates.Add();
			offer.Name = "Offer";
			offer.Data = Encoding.UTF8.GetBytes("offer body");
			database.Reports.Add().Name = "Sales";
			database.Filters.Add().Name = "Lund";
			database.Views.Add().Name = "Big";
			database.Save();

			var reopened = DemoCopy.Reopen(database);
			Assert.Equal("Sub Main()\nEnd Sub", Encoding.UTF8.GetString(reopened.VbaFile.Data));
			Assert.Equal("<actionpads/>", Encoding.UTF8.GetString(reopened.ActionpadsFile.Data));
			Assert.Equal("[settings]", Encoding.UTF8.GetString(reopened.SettingsFile.Data));
			Assert.Equal(new[] { "Lund", "Big" }, new[] { reopened.Filters.ToArray().Single().Name, reopened.Views.ToArray().Single().Name });
			string path = Path.Combine(Path.GetTempPath(), "dbadmin-" + Guid.NewGuid().ToString("N"), "offer.txt");
			// The Guid-named folder did not exist before, so Save creates it while writing the
			// template's body.
			reopened.DocumentTemplates.Lookup("Offer").Save(path);
			Assert.Equal("offer body", File.ReadAllText(path));
			File.WriteAllText(path, "new offer body");
			// Loading from offer.txt replaces the body, and the third instance later reports the
			// extension as "txt".
			reopened.DocumentTemplates.Lookup("Offer").Load(path);
			reopened.DocumentTemplates.Lookup("Offer").Name = "Offer 2";
			reopened.Reports.ToArray().Single().Delete();
			reopened.VbaFile.Data = Encoding.UTF8.GetBytes("Sub Other()\nEnd Sub");
			reopened.Save();
			// The folder is removed before the third open, so the stored template cannot depend on
			// the file.
			Directory.Delete(Path.GetDirectoryName(path), true);

			var third = DemoCopy.Reopen(database);
			// The rename replaces the old name, so "Offer" no longer resolves.
			Assert.Null(third.DocumentTemplates.Lookup("Offer"));
			Assert.Equal("new offer body", Encoding.UTF8.GetString(third.DocumentTemplates.Lookup("Offer 2").Data));
			Assert.Equal("txt", third.DocumentTemplates.Lookup("Offer 2").FileExtension);
			Assert.Empty(third.Reports.ToArray());
			Assert.Equal("Sub Other()\nEnd Sub", Encoding.UTF8.GetString(third.VbaFile.Data));
		}

		[Fact]
		public void IconsAndQueriesAreStoredWithTheItemsNamingThem()
		{
			var database = DemoCopy.Open();
			var company = database.Tables.Lookup("company");
			// Icon bytes go in through the table's icon attribute.
			company.Attribute("icon").Value = new byte[] { 1, 2, 3 };
			company.Fields.Lookup("type").Attribute("optionquery").Value = "City = 'Lund'";
			database.Save();

			var reopened = DemoCopy.Reopen(database).Tables.Lookup("company");
			Assert.Equal(new byte[] { 1, 2, 3 }, (byte[])reopened.Attribute("icon").Value);
			// The option query text comes back lower-cased.
			Assert.Equal("city = 'lund'", reopened.Fields.Lookup("type").Attribute("optionquery").Value);
			// Read as a number, the icon attribute holds a value above 1000 after the save.
			Assert.True(reopened.GetAttribute("icon", 0) > 1000);

			var again = DemoCopy.Reopen(database);
			again.Tables.Lookup("company").Fields.Lookup("type").Attribute("optionquery").Value = "";
			again.Save();
			// Saving an empty option query clears it: the next reopen reads null, not an empty
			// string.
			Assert.Null(DemoCopy.Reopen(database).Tables.Lookup("company").Fields.Lookup("type").Attribute("optionquery").Value);
		}
	}
}
