using System;
using System.Linq;
using System.Xml.Linq;
using Nordalix.Database.Administration.Core.Templates;
using Xunit;

namespace Nordalix.Tests.DatabaseAdministration
{
	public class TemplateTests
	{
		[Fact]
		public void ItemsAreCreatedFromTemplatesAndSaved()
		{
			var database = DemoCopy.Open();
			var templates = database.Templates;
			Console.WriteLine(string.Join(",", templates.GetTemplates(true).Select(t => t.GetType().Name + ":" + t.Name)));

			var order = database.Tables.Add((TableTemplate)templates.Lookup("order"));
			Console.WriteLine(order.Name + " " + order.Fields.Count);
			var company = database.Tables.Lookup("company");
			var email = company.Fields.Add((FieldTemplate)templates.Lookup("email"));
			var person = database.Tables.Lookup("person");
			person.Fields.ApplyTemplates((FieldPackageTemplate)templates.Lookup("contact"));
			Console.WriteLine(database.Batch.Xml);
			database.Save();
			var state = DemoCopy.State(database).Element("database");
			Console.WriteLine(string.Join("\n", state.Elements("table").Select(t => t.ToString())));
			var relation = database.Relations.Add((RelationTemplate)templates.Lookup("companyorders"));
			Console.WriteLine(database.Batch.Xml);
			database.Save();
			state = DemoCopy.State(database).Element("database");
			Console.WriteLine(string.Join("\n", state.Elements("table").Select(t => t.ToString())));
			Console.WriteLine(string.Join("\n", state.Elements("relation").Select(t => t.ToString())));
		}
	}
}
