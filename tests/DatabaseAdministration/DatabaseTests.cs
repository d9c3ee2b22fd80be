using System.Linq;
using System.Xml.Linq;
using Nordalix.LdcComponent;
using Xunit;
using AdminDatabase = Nordalix.Database.Administration.Full.Database;

namespace Nordalix.Tests.DatabaseAdministration
{
	public class DatabaseTests
	{
		// A database of the stand-in with the attribute structure 004 reads its tables' attributes from
		// (the XML names AttributeMetadata reads).
		private const string Registered = @"
<ldcdatabase name='dbadmin-tables' datasource='127.0.0.1' initialcatalog='dbadmin_tables' version='1810' registered='1' active='1'>
  <attributestructure>
    <table>
      <attribute name='idtable' datatype='3' increation='1' updateable='0' />
      <attribute name='name' datatype='202' increation='1' updateable='0' />
    </table>
  </attributestructure>
  <settings />
  <database timestamp='1'>
    <table idtable='1001' name='company' />
    <table idtable='1002' name='person' />
    <user iduser='1' username='admin' password='secret' active='1' />
  </database>
  <files />
  <data />
</ldcdatabase>";

		[Fact]
		public void OpenedDatabaseListsItsTables()
		{
			LdcServer.Run(root =>
			{
				if (!root.Elements("ldcdatabase").Any(d => (string)d.Attribute("name") == "dbadmin-tables"))
				{
					root.Add(XElement.Parse(Registered));
				}
			});

			var database = new AdminDatabase("127.0.0.1", "dbadmin-tables");
			database.Open("admin", "secret");

			Assert.True(database.IsOpen);
			Assert.Equal(new[] { "company", "person" }, database.Tables.ToArray().Select(t => t.Name).ToArray());
			Assert.Equal(1002, database.Tables.ToArray()[1].Id);
			database.Close();
		}
	}
}
