/*
 * Creates tables, fields and relations from database templates and checks what the items carry
 * after saving: display names, fields, category strings, attribute values and the link back to the
 * template. The attributes a template marks stay read-only on the item until DetachTemplate is
 * called. A template is offered or accepted only for tables where its conditions hold. Applying a
 * template again to a saved, detached field puts the template's values back.
 */
using System.Linq;
using Nordalix.Database.Administration.Core;
using Nordalix.Database.Administration.Core.Templates;
using Nordalix.Database.Administration.Full;
using Xunit;

namespace Nordalix.Tests.DatabaseAdministration
{
	/// <summary>004's templates: the stand-in serves stubs/LdcComponent/data/templates.xml.</summary>
	public class TemplateTests
	{
		[Fact]
		public void ItemsAreCreatedFromTemplatesAndSaved()
		{
			var database = DemoCopy.Open();
			TemplateCollection templates = database.Templates;
			// GetTemplates(true) lists the six templates in this order.
			Assert.Equal(new[] { "orderstatus", "email", "website", "contact", "order", "companyorders" }, templates.GetTemplates(true).Select(t => t.Name).ToArray());
			database.Tables.Add((TableTemplate)templates.Lookup("order"));
			database.Tables.Lookup("company").Fields.Add((FieldTemplate)templates.Lookup("email"));
			database.Tables.Lookup("person").Fields.ApplyTemplates((FieldPackageTemplate)templates.Lookup("contact"));
			database.Save();
			// The relation template is applied in a second step, after the order table it joins
			// has been saved.
			database.Relations.Add((RelationTemplate)templates.Lookup("companyorders"));
			database.Save();

			var again = DemoCopy.Reopen(database);
			Table order = again.Tables.Lookup("order");
			Assert.Equal("order", order.Template.Name);
			Assert.Equal("Ordrar", order.DisplayNamePlural.GetString("sv"));
			Assert.Equal(new[] { "ordernumber", "orderstatus", "company" }, order.Fields.ToArray().Select(f => f.Name).ToArray());
			// orderstatus points to a Category whose locale strings hold the two status names.
			var status = (Category)order.Fields.Lookup("orderstatus").GetAttribute("idcategory", null);
			Assert.Equal(new[] { "New", "Shipped" }, status.LocaleStrings.ToArray().Select(s => s.GetString("en")).ToArray());
			Assert.Equal(128, again.Tables.Lookup("company").Fields.Lookup("email").GetAttribute("length", 0));
			Assert.Equal("email", again.Tables.Lookup("person").Fields.Lookup("email").Template.Name);
			Assert.Equal("website", again.Tables.Lookup("person").Fields.Lookup("website").Template.Name);
			// The relation adds an orders field to company whose related table is the same order
			// object loaded in this database.
			Assert.Same(order, ((RelationField)again.Tables.Lookup("company").Fields.Lookup("orders")).RelatedTable);
		}

		[Fact]
		public void TemplatesLockWhatTheyMarkAndApplyWhereTheirConditionsHold()
		{
			var database = DemoCopy.Open();
			var email = (FieldTemplate)database.Templates.Lookup("email");
			Field field = database.Tables.Lookup("company").Fields.Add(email);
			Assert.Equal(128, field.GetAttribute("length", 0));
			// The template locks length but leaves name writable.
			Assert.False(field.Attribute("length").IsWritable);
			Assert.True(field.Attribute("name").IsWritable);
			Assert.Throws<AttributeNotWriteableException>(() => field.SetAttribute("length", 64));
			// DetachTemplate unlocks the attributes and sets databasetemplate to an empty string.
			field.DetachTemplate();
			field.SetAttribute("length", 64);
			Assert.Equal(string.Empty, field.GetAttribute("databasetemplate"));

			var website = (FieldTemplate)database.Templates.Lookup("website");
			// The website template does not apply to company. The same conditions filter the list
			// offered through the Simple model, which leaves email and contact.
			Assert.Throws<TemplateDoesNotApplyToTableException>(() => database.Tables.Lookup("company").Fields.Add(website));
			var names = database.SimpleDatabase.GetFieldTemplatesForTable(database.SimpleDatabase.GetTable("company")).Select(t => t.Name).ToArray();
			Assert.Equal(new[] { "email", "contact" }, names);
		}

		[Fact]
		public void TemplateAppliedAgainToASavedFieldSetsItsValues()
		{
			var database = DemoCopy.Open();
			var email = (FieldTemplate)database.Templates.Lookup("email");
			FieldCollection fields = database.Tables.Lookup("company").Fields;
			Field field = fields.Add(email);
			field.DetachTemplate();
			field.SetAttribute("length", 200);
			database.Save();
			// Applying the template to the collection rewrites the existing email field, linking
			// it to the template again and setting length from 200 back to 128.
			fields.ApplyTemplate(email);
			database.Save();

			field = DemoCopy.Reopen(database).Tables.Lookup("company").Fields.Lookup("email");
			Assert.Equal("email", field.Template.Name);
			Assert.Equal(128, field.GetAttribute("length", 0));
		}
	}
}
