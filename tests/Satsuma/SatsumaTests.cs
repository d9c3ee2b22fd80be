/*
 * Tests helpers of the Satsuma libraries: the XML settings file, the delimited work-file reader,
 * an HTTP reply read as text, string encryption, the CRM database structure, record sorting,
 * translations and the job progress notifier. xUnit creates a new instance for each test and
 * disposes it afterwards. The constructor and Dispose therefore give every test its own temporary
 * folder and remove it once the test ends.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using Nordalix.Satsuma.Data;
using Nordalix.Satsuma.Data.Pro;
using Nordalix.Satsuma.Par;
using Nordalix.Satsuma.Utility;
using Nordalix.Satsuma.Utility.Core;
using Xunit;

namespace Nordalix.Tests.Satsuma
{
	// Part 001's code without WPF: settings files, work-file reading, encryption, the CRM structure,
	// record sorting and translations.
	public class SatsumaTests : IDisposable
	{
		/// <summary>
		/// A GUID keeps each test's folder unique.
		/// </summary>
		readonly string _folder = Path.Combine(Path.GetTempPath(), "satsuma-" + Guid.NewGuid().ToString("N"));

		public SatsumaTests()
		{
			Directory.CreateDirectory(_folder);
		}

		public void Dispose()
		{
			Directory.Delete(_folder, true);
		}

		[Fact]
		public void XmlIniFileKeepsWrittenValuesOnDisk()
		{
			string file = Path.Combine(_folder, "settings.xml");
			// The file starts as a bare root element, which XmlIniFile fills with sections and
			// values.
			File.WriteAllText(file, "<file/>");

			var ini = new XmlIniFile(file);
			ini.Write("Import", "Folder", @"C:\work");
			// Numbers and booleans are written with typed overloads. The type of the default
			// passed to Read decides how each value is read back.
			ini.Write("Import", "BatchSize", 250);
			ini.Write("Import", "SmtpIsEnabled", true);
			ini.Write("Import", "Old", "x");
			// Writing an empty string removes the value, so a later Read returns the default.
			ini.Write("Import", "Old", "");

			var reread = new XmlIniFile(file);
			Assert.Equal(@"C:\work", reread.Read("Import", "Folder", ""));
			Assert.Equal(250, reread.Read("Import", "BatchSize", 0));
			Assert.True(reread.Read("Import", "SmtpIsEnabled", false));
			Assert.Equal("default", reread.Read("Import", "Old", "default"));
			// A section that does not exist also gives the default.
			Assert.Equal("default", reread.Read("Other", "Folder", "default"));
		}

		[Fact]
		public void WorkFileRowsBecomeRecordsWithNumericZerosDropped()
		{
			// A work file: a header line, then ';'-separated ISO-8859-1 rows; column N is field-N.
			string[] row1 = Enumerable.Repeat("", 80).ToArray();
			// Array indices start at 0 while attribute names count from 1: row1[45] becomes
			// field-46 and row1[72] becomes field-73.
			row1[1] = "M"; row1[44] = "5560001"; row1[45] = "Åby Bygg AB"; row1[72] = "0";
			string[] row2 = Enumerable.Repeat("", 80).ToArray();
			row2[1] = "P"; row2[44] = "5560002"; row2[72] = "1200";
			string header = string.Join(";", Enumerable.Range(1, 80).Select(i => "col" + i));
			string file = Path.Combine(_folder, "work.txt");
			// The blank line between the rows is skipped, and the last row has only three columns.
			// With ISO-8859-1, each letter beyond ASCII is written as a single byte.
			File.WriteAllText(file, header + "\r\n" + string.Join(";", row1) + "\r\n\r\n" + string.Join(";", row2) + "\r\n;P;x\r\n", Encoding.GetEncoding("ISO-8859-1"));

			var reader = new ImportFileReader();
			reader.Filename = file;
			reader.ColumnDelimiter = ';';
			// KeepRowTypeCount tallies rows by the value of field-2: M once and P twice.
			reader.KeepRowTypeCount = true;

			// Read returns 3, the number of data rows, leaving out the header and the blank line.
			Assert.Equal(3, reader.Read());
			var rows = ((XmlDocument)reader.Output).SelectNodes("/datarows/datarow").Cast<XmlElement>().ToList();
			Assert.Equal("M", rows[0].GetAttribute("field-2"));
			Assert.Equal("Åby Bygg AB", rows[0].GetAttribute("field-46"));
			Assert.False(rows[0].HasAttribute("field-73"));        // numeric column: 0 means no value
			Assert.Equal("1200", rows[1].GetAttribute("field-73"));
			Assert.Equal("x", rows[2].GetAttribute("field-3"));    // a row shorter than the header
			Assert.False(rows[2].HasAttribute("field-4"));
			Assert.Equal(1, reader.RowTypeCounts["M"]);
			Assert.Equal(2, reader.RowTypeCounts["P"]);
		}

		[Fact]
		public void ServiceRepliesKeepTheirLettersBeyondAscii()
		{
			using (var service = new System.Net.HttpListener())
			{
				// A free port on the loopback address keeps the listener from clashing with other
				// listeners.
				var address = "http://127.0.0.1:" + Nordalix.Tests.Telavox.Loopback.FreePort() + "/";
				service.Prefixes.Add(address);
				service.Start();
				// The listener answers a single request on a background task, sending a UTF-8 body
				// with its charset stated.
				Task.Run(() =>
				{
					var context = service.GetContext();
					var body = Encoding.UTF8.GetBytes("<Hit><Name>Åby Bygg AB</Name></Hit>");
					context.Response.ContentType = "text/xml; charset=utf-8";
					context.Response.OutputStream.Write(body, 0, body.Length);
					context.Response.Close();
				});

				// This WebRequest is created with new, so it cannot be the abstract
				// System.Net.WebRequest. GetResponseXml returns the reply body as a string,
				// letters beyond ASCII intact.
				var request = new WebRequest { Address = address, Method = "GET" };
				Assert.Equal("<Hit><Name>Åby Bygg AB</Name></Hit>", request.GetResponseXml());
			}
		}

		[Fact]
		public void EncryptedStringsDecryptOnlyWithTheirKeys()
		{
			// Encrypt takes the text and two more strings, and Decrypt needs the same two to give
			// the text back.
			string secret = Crypto.Encrypt("lösenord-123", "key", "saltsalt");

			Assert.NotEqual("lösenord-123", secret);
			Assert.Equal("lösenord-123", Crypto.Decrypt(secret, "key", "saltsalt"));
			// With a different first key, Decrypt either throws, which SafeDecrypt turns into
			// null, or returns other text. Either way the result differs from the original.
			Assert.NotEqual("lösenord-123", SafeDecrypt(secret, "other", "saltsalt"));
			// Empty input encrypts to an empty string.
			Assert.Equal("", Crypto.Encrypt("", "key", "saltsalt"));
		}

		/// <summary>
		/// Returns null when Decrypt throws, so that a failed decryption can be compared like any
		/// other result.
		/// </summary>
		static string SafeDecrypt(string value, string key1, string key2)
		{
			try { return Crypto.Decrypt(value, key1, key2); }
			catch (Exception) { return null; }
		}

		[Fact]
		public void DatabaseStructureGivesTablesFieldTypesAndRelations()
		{
			// Relation 7 joins the two tables: person's company field is side 1 and company's
			// person field is side 2.
			var structure = new DatabaseStructurePro(
				"<database>" +
				"<table idtable='1' name='company' localname='Company' label='1'>" +
				"<field idfield='11' name='name' localname='Name' fieldtype='1' label='1' access='3' length='128'/>" +
				"<field idfield='12' name='turnover' fieldtype='3' type='1'/>" +
				"<field idfield='13' name='person' fieldtype='16' relationsingle='0' relatedtable='person' idrelation='7' relationside='2'/>" +
				"<field idfield='14' name='unknown' fieldtype='99'/>" +
				"</table>" +
				"<table idtable='2' name='person' label='2'>" +
				"<field idfield='21' name='company' localname='Works at' fieldtype='16' relationsingle='1' relatedtable='company' idrelation='7' relationside='1'/>" +
				"</table>" +
				"<relation idrelation='7'><field side='1' idfield='21'/><field side='2' idfield='13'/></relation>" +
				"</database>");

			ITable company = structure.Tables.Lookup(TableType.Company);
			// The field with fieldtype 99 is left out of Fields.
			Assert.Equal(new[] { "name", "turnover", "person" }, company.Fields.Select(f => f.Name));
			// Lookup also matches a field's localname, as Name here and Works at below show.
			Assert.Equal(FieldType.Text, company.Fields.Lookup("Name").Type);
			Assert.Equal(Access.ReadWrite, company.Fields.Lookup("name").Access);
			Assert.Equal(FieldType.Currency, company.Fields.Lookup("turnover").Type);

			IField link = structure.Tables.Lookup("person").Fields.Lookup("Works at");
			Assert.Equal(FieldType.Link, link.Type);
			// RelationField crosses relation 7 to the field on the other side: person's single
			// link is paired with company's multi link.
			Assert.Equal(FieldType.MultiLink, link.RelationField.Type);
			Assert.Equal(TableType.Company, link.RelationField.Table.Type);
		}

		[Fact]
		public void RecordsSortOnTheirFieldsInTurn()
		{
			var doc = new XmlDocument();
			doc.LoadXml("<records><person field-4='Eva' field-5='Ström'/><person field-4='anna' field-5='Berg'/><person field-4='Eva' field-5='Alm'/></records>");
			// ClientXmlRecord objects go into a list typed on CrmXmlRecord, which Add accepts only
			// if the first is a CrmXmlRecord.
			var records = new XmlRecords<CrmXmlRecord>(TableType.Person);
			foreach (XmlNode node in doc.DocumentElement.ChildNodes)
				records.Add(new ClientXmlRecord(TableType.Person, node, null));

			// field-4 is compared first, and the comparison is not ordinal: the lowercase value
			// sorts ahead of the two capitalized ones. The two equal field-4 values are then
			// ordered by field-5, Alm before Ström.
			records.Sort(new XmlRecordComparer<CrmXmlRecord>(new[] { "field-4", "field-5" }));

			Assert.Equal(new[] { "Berg", "Alm", "Ström" }, records.Select(r => r.GetValue("field-5", "")));
		}

		[Fact]
		public void TranslationsComeFromTheEmbeddedBundle()
		{
			// Initialize selects the language. A key with no entry comes back as its part after
			// the dot, as Missing shows.
			LanguageBundle.Initialize("sv");

			// The extra arguments fill the placeholders of the string that was found.
			Assert.Equal("Loaded 3 companies and 7 persons.", LanguageBundle.GetString("ImportFileWorker.EndLoadFileCP", "3", "7"));
			Assert.Equal("PAR id:", LanguageBundle.GetString("CompanyListItem.ParidLabel"));
			Assert.Equal("Missing", LanguageBundle.GetString("NoSuchSection.Missing"));
		}

		[Fact]
		public void AddedJobsAreAnnouncedWithTheirPositions()
		{
			var notifier = new Nordalix.Satsuma.Utility.JobsProgressNotifier.JobsProgressNotifier();
			var announced = new System.Collections.Generic.List<int>();
			// JobAdded reports each job's position, counted from 0, in the order the jobs were
			// added.
			notifier.JobAdded += e => announced.Add(e.Index);

			notifier.AddJob(new Nordalix.Satsuma.Utility.JobsProgressNotifier.Job { Name = "Import" });
			notifier.AddJob(new Nordalix.Satsuma.Utility.JobsProgressNotifier.Job { Name = "Export" });

			Assert.Equal(new[] { 0, 1 }, announced);
		}
	}
}
