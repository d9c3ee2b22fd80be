/*
 * Runs the data-access layer against the demo database. Sessions log in by password or resume by
 * identifier, and LdcDatabase batches add, change and remove company records. StoredProcedure
 * executes procedures and maps component errors to typed exceptions, and ExpressionParser turns
 * query text into the parser's XML. Records re-reads a table through csp_getrecords, so batch
 * results are checked against what is stored rather than against what the batch returned.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Nordalix.Database.Ldc;
using Nordalix.Database.LdcQGen;
using Xunit;

namespace Nordalix.Tests.Database
{
	/// <summary>003's jobs, run against the data component's stand-in (stubs/LdcComponent), whose demo database
	/// "demo" has users admin/admin-pw (administrator) and anna/anna-pw, and tables company and person.</summary>
	public class LdcTests
	{
		private const string Db = "demo";

		private static ProcedureResult Records(string table)
		{
			// @@count is passed InOut starting at 0; callers use only Data, the returned rows.
			var procedure = new StoredProcedure(Db, "csp_getrecords");
			procedure.Parameters.Add("@@table", table);
			procedure.Parameters.Add("@@count", 0, ParameterDirection.InOut);
			return procedure.Execute();
		}

		[Fact]
		public void SessionLogsInResumesAndLogsOut()
		{
			var session = new LdcSession(Db);
			session.Login("anna", "anna-pw");
			var resumed = new LdcSession(Db);
			// Resuming needs only the identifier of an open session; the resumed session reports
			// anna's rights, not an administrator's.
			resumed.Login(session.Identifier);
			Assert.False(resumed.IsAdministrator());

			var admin = new LdcSession(Db);
			admin.Login("admin", "admin-pw");
			Assert.True(admin.IsAdministrator());
			admin.Logout();

			// ThrowsAny accepts a COMException or any subclass for the wrong password.
			Assert.ThrowsAny<COMException>(() => new LdcSession(Db).Login("anna", "wrong"));
			string identifier = session.Identifier;
			session.Logout();
			// The identifier is copied before Logout; once that session is closed, resuming with
			// it throws InvalidSessionException.
			Assert.Throws<InvalidSessionException>(() => new LdcSession(Db).Login(identifier));
		}

		[Fact]
		public void LoggingOutAResumedSessionLeavesItOpen()
		{
			var session = new LdcSession(Db);
			session.Login("anna", "anna-pw");
			var resumed = new LdcSession(Db);
			resumed.Login(session.Identifier);
			// Logging out the resumed session leaves the password-opened one valid; only the
			// latter's Logout ends it.
			resumed.Logout();
			Assert.True(session.IsValid());
			session.Logout();
			Assert.False(session.IsValid());
		}

		[Fact]
		public void BatchAddsUpdatesAndRemovesRecords()
		{
			var session = new LdcSession(Db);
			session.Login("anna", "anna-pw");
			using (var batch = new LdcDatabase(session))
			{
				// -1 marks a new record; UpdateBatch2's reply maps it as idold to the idnew the
				// component assigned.
				batch.AddDatabase("<xml><company idcompany=\"-1\" name=\"Batch AB\" city=\"Lund\"/></xml>");
				XElement record = XElement.Parse(batch.UpdateBatch2()).Element("record");
				Assert.Equal("-1", record.Attribute("idold").Value);
				string id = record.Attribute("idnew").Value;
				// Re-queries on every call, so each assertion sees the stored state after the
				// latest UpdateBatch2; SingleOrDefault gives null once the record is gone.
				Func<XElement> stored = () => Records("company").Data.Elements().SingleOrDefault(c => c.Attribute("idcompany").Value == id);
				Assert.Equal("Batch AB", stored().Attribute("name").Value);

				// An update carries only the id and the attributes to change.
				batch.UpdateDatabase("<xml><company idcompany=\"" + id + "\" city=\"Ystad\"/></xml>");
				batch.UpdateBatch2();
				Assert.Equal("Ystad", stored().Attribute("city").Value);

				batch.RemoveDatabase("<xml><company idcompany=\"" + id + "\"/></xml>");
				batch.UpdateBatch2();
				Assert.Null(stored());
			}
			session.Logout();
		}

		[Fact]
		public void StoredProcedureReturnsDataAndOutputParameters()
		{
			// A Guid in the name keeps repeated runs from colliding with filters already stored.
			string name = "filter " + Guid.NewGuid();
			var add = new StoredProcedure(Db, "lsp_syncaddfilter");
			add.Parameters.Add("@@name", name);
			add.Parameters.Add("@@filter", "<syncfilter/>");
			add.Parameters.Add("@@idsyncfilter", 0, ParameterDirection.InOut);
			ProcedureResult added = add.Execute();
			// The InOut value comes back through OutputParameters as a boxed int, the new filter's
			// id.
			int id = (int)added.OutputParameters["@@idsyncfilter"];
			Assert.True(id > 0);

			XElement names = new StoredProcedure(Db, "lsp_syncgetfilters").Execute().Data;
			// The listing is matched by id, so other filters already in the database do not
			// disturb the check.
			Assert.Equal(name, names.Element("syncfilternames").Elements().Single(n => n.Attribute("idsyncfilter").Value == id.ToString()).Value);

			// A missing procedure gets its own exception type, carrying the name that was asked
			// for.
			var missing = Assert.Throws<StoredProcedureNotFoundException>(() => new StoredProcedure(Db, "lsp_nosuchprocedure").Execute());
			Assert.Equal("lsp_nosuchprocedure", missing.ProcedureName);
		}

		[Fact]
		public void StoredProcedureMapsComponentErrors()
		{
			// -2147217887 not about a missing procedure: a value longer than the parameter (nvarchar(64)).
			var tooLong = new StoredProcedure(Db, "csp_getrecords");
			// 65 characters, one past the limit; the component's COMException stays reachable as
			// InnerException with its code.
			tooLong.Parameters.Add("@@table", new string('x', 65));
			var error = Assert.Throws<StoredProcedureExecutionException>(() => tooLong.Execute());
			Assert.Equal(-2147217887, ((COMException)error.InnerException).ErrorCode);

			// Any other code: a value the parameter's type cannot take.
			var badType = new StoredProcedure(Db, "csp_getrecords");
			badType.Parameters.Add("@@table", "company");
			badType.Parameters.Add("@@count", "many", ParameterDirection.InOut);
			Assert.Throws<StoredProcedureExecutionException>(() => badType.Execute());

			// -2130492517: no such database.
			Exception noDatabase = Assert.ThrowsAny<Exception>(() => new StoredProcedure("nosuchdb", "csp_getrecords").Execute());
			// Matched by type name only, so any exception type with that name passes.
			Assert.Equal("DatabaseNotFoundException", noDatabase.GetType().Name);
		}

		[Fact]
		public void ProcedureParametersTakeTheirValueType()
		{
			// Procedure "any" is never executed; the collection only records each parameter's
			// name, value and type.
			var parameters = new StoredProcedure(Db, "any").Parameters;
			parameters.Add("@@int", 5);
			parameters.Add("@@long", 5L);
			parameters.Add("@@text", "x");
			// A null with no explicit type becomes VT_NULL; with VT_BOOL given, a null value stays
			// null.
			parameters.Add("@@none", null);
			parameters.Add("@@yes", true, VarEnum.VT_BOOL);
			parameters.Add("@@no", false, VarEnum.VT_BOOL, ParameterDirection.InOut);
			parameters.Add("@@unset", null, VarEnum.VT_BOOL);
			var byName = parameters.ToDictionary(p => p.Name);
			Assert.Equal(VarEnum.VT_I4, byName["@@int"].DataType);
			Assert.Equal(VarEnum.VT_I8, byName["@@long"].DataType);
			Assert.Equal(VarEnum.VT_BSTR, byName["@@text"].DataType);
			Assert.Equal(VarEnum.VT_NULL, byName["@@none"].DataType);
			// A true VT_BOOL is stored as "-1", the COM VARIANT_TRUE, and false as "0".
			Assert.Equal("-1", byName["@@yes"].Value);
			Assert.Null(byName["@@unset"].Value);
			// ToString renders the parameter as XML: valuetype 11 is VT_BOOL's number and
			// output="1" marks InOut.
			Assert.Equal("<parameter name=\"@@no\" value=\"0\" valuetype=\"11\" output=\"1\" />", byName["@@no"].ToString());
			// A value of a type outside those mapped, such as Guid, is refused when added.
			Assert.Throws<ArgumentException>(() => parameters.Add("@@guid", Guid.Empty));
		}

		[Fact]
		public void ExpressionParserHandsBackTheParsersXml()
		{
			var session = new LdcSession(Db);
			session.Login("admin", "admin-pw");
			// The schema XML is read with an admin session, which is logged out before parsing, so
			// the parser works from the XElement alone.
			var structure = XElement.Parse(new Nordalix.Data.Components.Wrapper.Database { SessionIdentifier = session.Identifier }.get_XML(string.Empty));
			session.Logout();

			string xml = new ExpressionParser(structure).Parse("Name = 'Nordic'", "company");
			// Names and text come back lower-cased: "Name = 'Nordic'" gives "name = 'nordic'".
			Assert.Equal("name = 'nordic'", XElement.Parse(xml).Value);
			// A whitespace-only option query yields an empty string rather than XML.
			Assert.Equal(string.Empty, new ExpressionParser(structure).ParseOptionQuery(" ", "company"));
		}
	}
}
