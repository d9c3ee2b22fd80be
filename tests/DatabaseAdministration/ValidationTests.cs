/*
 * Checks that database, table and field names are rejected by the administration API, and that a
 * rejection leaves nothing behind: no new database is found and the batch stays empty. Some
 * failures throw their own exception directly. Others come as AddFieldException wrapping the
 * specific cause, which the Inner helper unwraps.
 */
using System;
using Nordalix.Database.Administration.Core;
using Nordalix.Database.Administration.Full;
using Xunit;
using AdminDatabase = Nordalix.Database.Administration.Full.Database;

namespace Nordalix.Tests.DatabaseAdministration
{
	/// <summary>The rules 004 checks names against before anything reaches the data component.</summary>
	public class ValidationTests
	{
		/// <summary>
		/// Asserts that action throws TOuter whose InnerException is exactly of type TInner, and
		/// returns that inner exception.
		/// </summary>
		private static TInner Inner<TOuter, TInner>(Action action) where TOuter : Exception where TInner : Exception
		{
			return Assert.IsType<TInner>(Assert.Throws<TOuter>(action).InnerException);
		}

		[Fact]
		public void DatabaseNamesCatalogsCollationsAndLanguagesAreChecked()
		{
			var databases = new Databases(Admin.Server);
			// Each call builds a new request against the test server, so a property set on one
			// request does not carry over to another.
			Func<string, AddDatabaseRequest> request = name =>
			{
				AddDatabaseRequest r = databases.CreateDatabaseRequest();
				r.Name = name;
				r.DataSource = Admin.Server;
				return r;
			};

			// Slashes and dots are rejected in a database name, and a name of 124 characters is
			// already too long.
			Assert.Throws<InvalidDatabaseNameException>(() => databases.Add(request("sales/2024")));
			Assert.Throws<InvalidDatabaseNameException>(() => databases.Add(request("sales.old")));
			Assert.Throws<NameTooLongException>(() => databases.Add(request(new string('a', 124))));
			AddDatabaseRequest catalog = request("sales");
			catalog.InitialCatalog = "Sales-2024";
			Assert.Throws<InvalidInitialCatalogException>(() => databases.Add(catalog));
			AddDatabaseRequest collation = request("sales");
			collation.Collation = "xx";
			Assert.Throws<CollationNotSupportedException>(() => databases.Add(collation));
			// The name check ignores case: Demo clashes with the existing demo database.
			Assert.Throws<DatabaseNameAlreadyExistsException>(() => databases.Add(request("Demo")));
			// A data source made only of whitespace counts as missing.
			Assert.Throws<DataSourceIsNullException>(() => databases.Add("sales", " ", "sales", "en"));
			Assert.Null(databases.Lookup("sales"));
		}

		[Fact]
		public void TableNamesAndDisplayNamesAreChecked()
		{
			AdminDatabase database = Admin.Open("demo", "admin", "admin-pw");
			// A capital letter or a hyphen makes a table name invalid, while project_2, with a
			// digit and an underscore, is accepted below.
			Assert.Contains("'Project' contains invalid characters", Assert.Throws<AddTableException>(() => database.Tables.Add("Project")).Message);
			Assert.Contains("'project-x' contains invalid characters", Assert.Throws<AddTableException>(() => database.Tables.Add("project-x")).Message);
			Assert.Throws<TableNameAlreadyExistsException>(() => database.Tables.Add("company"));
			Table table = database.Tables.Add("project_2");
			// A period is not allowed in a display name, and a display name may not repeat another
			// table's in the same language.
			Assert.Throws<InvalidTableDisplayNameException>(() => table.DisplayName.SetString("en", "Proj."));
			Assert.Throws<TableDisplayNameAlreadyExistsException>(() => table.DisplayName.SetString("sv", "Företag"));
			Assert.Throws<TableNameAlreadyExistsException>(() => table.Name = "person");
			// Deleting the unsaved table also removes its pending add, so the batch ends up empty.
			table.Delete();
			Assert.True(database.Batch.IsEmpty);
		}

		[Fact]
		public void FieldNamesAndTypesAreChecked()
		{
			AdminDatabase database = Admin.Open("demo", "admin", "admin-pw");
			FieldCollection fields = database.Tables.Lookup("person").Fields;
			// The name status clashes with a system field, a name may not start with a digit or
			// contain a hyphen, and system is not a type that can be added.
			Inner<AddFieldException, SystemFieldNameConflictException>(() => fields.Add("status", "string"));
			Inner<AddFieldException, InvalidFieldNameFirstCharException>(() => fields.Add("2nd", "string"));
			Inner<AddFieldException, InvalidFieldNameException>(() => fields.Add("e-mail", "string"));
			Inner<AddFieldException, InvalidFieldTypeException>(() => fields.Add("mobile", "system"));
			// A duplicate name throws directly, without the AddFieldException wrapper.
			Assert.Throws<FieldNameAlreadyExistsException>(() => fields.Add("email", "string"));
			Field field = fields.Add("mobile", "string");
			// A field's display name may not equal the name of another field.
			Assert.Throws<FieldDisplayNameConflictsNameException>(() => field.DisplayName.SetString("en", "email"));
			field.Delete();
			Assert.True(database.Batch.IsEmpty);
		}
	}
}
