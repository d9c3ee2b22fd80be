/*
 * Checks the schema model of the administration layer. It loads tables, fields, categories,
 * relations, groups, policies and procedures from the demo database and exports them as XML.
 * Further tests save new and changed items, pick up another instance's saves on Refresh, and
 * compare two databases with Comparer. Changes are made on one AdminDatabase and checked on a
 * separately opened one, so only what Save sent to the server counts.
 */
using System.Linq;
using System.Xml.Linq;
using Nordalix.Database.Administration.Core;
using Nordalix.Database.Administration.Full;
using Nordalix.Database.Administration.Full.Utils;
using Xunit;
using AdminDatabase = Nordalix.Database.Administration.Full.Database;

namespace Nordalix.Tests.DatabaseAdministration
{
	/// <summary>004's schema jobs (4, 5, 9) against the data component's stand-in.</summary>
	public class SchemaTests
	{
		[Fact]
		public void SchemaLoadsAndExportsAsXml()
		{
			AdminDatabase database = Admin.Open("demo", "admin", "admin-pw");

			Table company = database.Tables.Lookup("company");
			// Tables and fields come back in their stored order, which these array comparisons
			// rely on.
			Assert.Equal(new[] { "company", "person" }, database.Tables.ToArray().Select(t => t.Name).ToArray());
			Assert.Equal("Företag", company.DisplayName.GetString("sv"));
			Assert.Equal(new[] { "name", "phone", "city", "type", "persons" }, company.Fields.ToArray().Select(f => f.Name).ToArray());
			Field type = company.Fields.Lookup("type");
			Assert.Equal("option", type.FieldType.Name);
			// An option field's idcategory attribute holds a Category whose locale strings are the
			// options.
			Assert.Equal(new[] { "Kund", "Prospekt" }, ((Category)type.GetAttribute("idcategory", null)).LocaleStrings.ToArray().Select(s => s.GetString("sv")).ToArray());
			Relation relation = database.Relations.ToArray().Single();
			Assert.Equal("company", relation.Field1.Name);
			// Assert.Same: the relation's second field belongs to the very Table object that
			// Tables.Lookup returned.
			Assert.Same(company, relation.Field2.Table);
			// Group membership is a list of user ids.
			Assert.Equal(new[] { 2, 3 }, database.Groups.Lookup("Sales").Users);
			Assert.Equal(AccessType.ReadWriteAddDelete, database.Policies.Lookup(1).GetAccess(database.Groups.Lookup("Everyone")));
			Assert.Equal("Default", company.Policy.Name);
			Assert.Equal(2, database.StoredProcedures.Lookup("csp_getrecords").Parameters.Count);
			Assert.True(database.FieldTypes.Lookup("relation").IsCreatable);
			Assert.Equal("vba", database.FileTypes.Lookup(121).Name);

			XElement xml = database.Xml;
			// The export carries the same timestamp that the database reports.
			Assert.Equal(database.Timestamp, (string)xml.Attribute("timestamp"));
			Assert.Equal("1005", (string)xml.Elements("table").First().Elements("field").Single(f => (string)f.Attribute("name") == "name").Attribute("localname"));
			// The last user element and the second group element are checked by position, so the
			// export order matters.
			Assert.Equal(new[] { "olle", "Sales" }, new[] { xml.Elements("user").Last().Attribute("username").Value, xml.Elements("group").ElementAt(1).Attribute("name").Value });
			Assert.Contains(xml.Elements("procedure"), p => (string)p.Attribute("name") == "csp_getrecords");
		}

		[Fact]
		public void SchemaChangesAreSavedWithTheIdsTheComponentHandsBack()
		{
			AdminDatabase database = Admin.Create("dbadmin-schema");
			Table client = database.Tables.Add("client");
			Table project = database.Tables.Add("project");
			project.DisplayName.SetString("en", "Project");
			Field title = project.Fields.Add("title", "string");
			Field stage = project.Fields.Add("stage", "option");
			LocaleString planned = ((Category)stage.GetAttribute("idcategory", null)).LocaleStrings.Add();
			planned.SetString("en", "Planned");
			// Adds a field "client" on project and a field "projects" on client, as the later
			// lookups show.
			Relation relation = database.Relations.Add("project", "client", false, "client", "projects", false);
			// Save takes the ids the component hands back for new items; all six come out above
			// 1000.
			database.Save();

			Assert.True(new[] { client.Id, project.Id, title.Id, stage.Id, planned.Id, relation.Id }.All(id => id > 1000));
			AdminDatabase again = Admin.Open("dbadmin-schema", "admin", "admin-pw");
			Table saved = again.Tables.Lookup(project.Id);
			Assert.Equal("Project", saved.DisplayName.GetString("en"));
			// The "client" field the relation added is left out, leaving the two fields added by
			// hand in their order.
			Assert.Equal(new[] { title.Id, stage.Id }, saved.Fields.ToArray().Where(f => f.Name != "client").Select(f => f.Id).ToArray());
			Assert.Equal("Planned", again.Categories.LookupString(planned.Id).GetString("en"));
			Assert.Equal("projects", again.Relations.Lookup(relation.Id).Field2.Name);

			saved.Name = "assignment";
			saved.Fields.Lookup("title").Name = "heading";
			saved.Fields.Lookup("stage").Delete();
			// Deleting the relation's field on client removes the relation too once saved.
			again.Tables.Lookup("client").Fields.Lookup("projects").Delete();
			again.Save();
			// Refresh(false) reloads the first instance so it sees the second one's rename, field
			// changes and removed relation.
			database.Refresh(false);
			Assert.Equal("assignment", database.Tables.Lookup(project.Id).Name);
			Assert.Equal(new[] { "heading" }, database.Tables.Lookup(project.Id).Fields.ToArray().Select(f => f.Name).ToArray());
			Assert.Empty(database.Relations.ToArray());

			database.Tables.Lookup("assignment").Delete();
			database.Save();
			// A fresh open lists only client, so the table delete was saved.
			Assert.Equal(new[] { "client" }, Admin.Open("dbadmin-schema", "admin", "admin-pw").Tables.ToArray().Select(t => t.Name).ToArray());
		}

		[Fact]
		public void FieldsAddedElsewhereAppearOnRefresh()
		{
			AdminDatabase database = Admin.Create("dbadmin-refresh");
			database.Tables.Add("note").Fields.Add("text", "string");
			database.Save();
			AdminDatabase other = Admin.Open("dbadmin-refresh", "admin", "admin-pw");
			Assert.Single(other.Tables.Lookup("note").Fields.ToArray());

			database.Tables.Lookup("note").Fields.Add("author", "string");
			database.Save();
			// Until this Refresh, the second instance keeps the single field it loaded.
			other.Refresh(false);
			Assert.Equal(new[] { "text", "author" }, other.Tables.Lookup("note").Fields.ToArray().Select(f => f.Name).ToArray());
		}

		[Fact]
		public void ComparisonReportsTheDifferingTables()
		{
			AdminDatabase demo = Admin.Open("demo", "admin", "admin-pw");
			// Two opens of one database compare equal.
			Assert.True(new Comparer(demo, Admin.Open("demo", "admin", "admin-pw")).CompareAll());

			AdminDatabase copy = Admin.Create("dbadmin-compare");
			// Same table and field names as demo, but the integer type makes the structures
			// differ.
			copy.Tables.Add("company").Fields.Add("name", "integer");
			copy.Save();
			var comparer = new Comparer(demo, copy);
			Assert.False(comparer.CompareAll());
			// The source log names both demo tables, sorted because its order is not relied on.
			Assert.Equal(new[] { "company", "person" }, comparer.SourceStructureLog.Elements("table").Select(t => (string)t.Attribute("name")).OrderBy(n => n).ToArray());
			// The target log records the field type as an id, resolved here back to "integer".
			Assert.Equal("integer", copy.FieldTypes.Lookup((int)comparer.TargetStructureLog.Element("table").Elements("field").First(f => (string)f.Attribute("name") == "name").Attribute("fieldtype")).Name);
			// Comparing leaves demo unchanged: its export equals that of a fresh open.
			Assert.Equal(demo.Xml.ToString(), Admin.Open("demo", "admin", "admin-pw").Xml.ToString());
		}

		[Fact]
		public void ComparisonSkipsSwitchedOffLanguagesAndSeesAnotherPolicy()
		{
			AdminDatabase database = Admin.Create("dbadmin-compare-again");
			database.SetLanguages(new[] { "en", "sv", "fi" }, "en");
			Table note = database.Tables.Add("note");
			note.DisplayName.SetString("en", "Note");
			note.DisplayName.SetString("sv", "Anteckning");
			note.DisplayName.SetString("fi", "Muistiinpano");
			database.Policies.Add("Other");
			database.Save();
			// Languages change over three saves; by the end sv and da are off, although note had
			// an sv display name.
			database.SetLanguages(new[] { "en", "sv", "fi", "da" }, "fi");
			database.Save();
			database.SetLanguages(new[] { "en", "fi" }, "en");
			database.Save();

			AdminDatabase again = Admin.Open("dbadmin-compare-again", "admin", "admin-pw");
			// Two fresh opens still compare equal after those switches.
			Assert.True(new Comparer(again, Admin.Open("dbadmin-compare-again", "admin", "admin-pw")).CompareAll());

			AdminDatabase moved = Admin.Open("dbadmin-compare-again", "admin", "admin-pw");
			// Moving note to the Other policy, without saving, is enough for the comparison to
			// differ and name note in the target log.
			moved.Tables.Lookup("note").Policy = moved.Policies.Lookup("Other");
			var comparer = new Comparer(again, moved);
			Assert.False(comparer.CompareAll());
			Assert.Equal("note", (string)comparer.TargetStructureLog.Element("table").Attribute("name"));
		}

		[Fact]
		public void ItemsSavedWithoutADisplayNameCanBeNamedLater()
		{
			AdminDatabase database = Admin.Create("dbadmin-unnamed");
			// The table and field are saved without any display name.
			database.Tables.Add("memo").Fields.Add("body", "string");
			database.Save();

			AdminDatabase again = Admin.Open("dbadmin-unnamed", "admin", "admin-pw");
			again.Tables.Lookup("memo").Fields.Lookup("body").DisplayName.SetString("en", "Body");
			again.Save();
			// The display name set through the reopened instance is read back by a third open.
			Assert.Equal("Body", Admin.Open("dbadmin-unnamed", "admin", "admin-pw").Tables.Lookup("memo").Fields.Lookup("body").DisplayName.GetString("en"));
		}
	}
}
