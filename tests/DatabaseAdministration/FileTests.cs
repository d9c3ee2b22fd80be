using System;
using System.IO;
using File = System.IO.File;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Xunit;

namespace Nordalix.Tests.DatabaseAdministration
{
	public class FileTests
	{
		[Fact]
		public void SystemFilesAndDocumentsAreSavedAndRead()
		{
			var database = DemoCopy.Open();
			database.VbaFile.Data = Encoding.UTF8.GetBytes("Sub Main()\nEnd Sub");
			database.ActionpadsFile.Data = Encoding.UTF8.GetBytes("<actionpads/>");
			database.SettingsFile.Data = Encoding.UTF8.GetBytes("[settings]");
			var template = database.DocumentTemplates.Add();
			template.Name = "Offer";
			template.Data = Encoding.UTF8.GetBytes("offer body");
			var report = database.Reports.Add();
			report.Name = "Sales";
			var filter = database.Filters.Add();
			filter.Name = "Lund";
			var view = database.Views.Add();
			view.Name = "Big";
			database.Save();
			Console.WriteLine(DemoCopy.State(database).Element("files"));

			var reopened = DemoCopy.Reopen(database);
			Console.WriteLine(Encoding.UTF8.GetString(reopened.VbaFile.Data));
			var offer = reopened.DocumentTemplates.Lookup("Offer");
			Console.WriteLine(Encoding.UTF8.GetString(offer.Data));
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "offer.docx");
			offer.Save(path);
			File.WriteAllText(path, "new offer body");
			offer.Load(path);
			offer.Name = "Offer 2";
			reopened.Reports.ToArray().Single(r => r.Name == "Sales").Delete();
			reopened.Save();
			Console.WriteLine(DemoCopy.State(database).Element("files"));
		}
	}
}
namespace Nordalix.Tests.DatabaseAdministration
{
	public class AttributeFileTests
	{
		[Fact]
		public void IconsAndQueriesAreSavedWithTheirItems()
		{
			var database = DemoCopy.Open();
			var company = database.Tables.Lookup("company");
			company.Attribute("icon").Value = new byte[] { 1, 2, 3 };
			company.Fields.Lookup("type").Attribute("optionquery").Value = "city = 'Lund'";
			Console.WriteLine(database.Batch.Xml);
			database.Save();
			Console.WriteLine(DemoCopy.State(database).Element("files"));
			Console.WriteLine(DemoCopy.State(database).Element("database").Element("table"));
			var reopened = DemoCopy.Reopen(database);
			Console.WriteLine(string.Join(",", (byte[])reopened.Tables.Lookup("company").Attribute("icon").Value));
			Console.WriteLine(reopened.Tables.Lookup("company").Fields.Lookup("type").Attribute("optionquery").Value);
		}
	}
}
