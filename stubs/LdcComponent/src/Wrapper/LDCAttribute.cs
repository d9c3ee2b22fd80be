// Stands in for the data component's attribute object (LDC.Attribute; the ProgId is inferred): the attribute structures.
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Nordalix.LdcComponent;

namespace Nordalix.Data.Components.Wrapper
{
    [ComVisible(true)]
    [ProgId("LDC.Attribute")]
    public class LDCAttribute : ComponentObject
    {
        /// <summary>The server's &lt;attributestructure&gt; (attributes of a database: default language, collation).</summary>
        public string DatabaseXML
        {
            get { return LdcServer.Run(root => root.Element("attributestructure").ToString()); }
        }

        /// <summary>The session's database's &lt;attributestructure&gt;, or the server's when the database has none.</summary>
        public string XML
        {
            get
            {
                string name = CurrentSession.Database;
                return LdcServer.Run(root => (LdcServer.FindDatabase(root, name).Element("attributestructure") ?? root.Element("attributestructure")).ToString());
            }
        }
    }
}
