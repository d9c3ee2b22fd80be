// Stands in for the data component's server object (LDC.System; the ProgId is inferred): the registry of databases.
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Nordalix.LdcComponent;

namespace Nordalix.Data.Components.Wrapper
{
    [ComVisible(true)]
    [ProgId("LDC.System")]
    public class LDCSystem : ComponentObject
    {
        /// <summary>&lt;databases&gt;&lt;database name datasource initialcatalog/&gt;... of the registered databases.</summary>
        public string get_DatabasesXML(string filter)
        {
            return LdcServer.Run(root => new XElement("databases", root.Elements("ldcdatabase")
                .Where(d => (string)d.Attribute("registered") != "0")
                .Select(d => new XElement("database", d.Attributes("name"), d.Attributes("datasource"), d.Attributes("initialcatalog")))).ToString());
        }

        /// <summary>&lt;databases&gt;&lt;database name datasource initialcatalog&gt;&lt;setting name value/&gt;...&lt;language code active/&gt;...</summary>
        public string get_DatabaseXML(string name)
        {
            return LdcServer.Run(root =>
            {
                XElement db = LdcServer.FindDatabase(root, name);
                return new XElement("databases", new XElement("database",
                    db.Attributes("name"), db.Attributes("datasource"), db.Attributes("initialcatalog"),
                    db.Element("settings").Elements("setting").Select(s => new XElement("setting", s.Attributes("name"), s.Attributes("value"))),
                    db.Element("database").Elements("language").Select(l => new XElement("language",
                        new XAttribute("code", (string)l.Attribute("languagecode")), l.Attributes("active"))))).ToString();
            });
        }

        public int GetDatabaseVersion(string name)
        {
            return LdcServer.Run(root => (int?)LdcServer.FindDatabase(root, name).Attribute("version") ?? 0);
        }

        public bool ServerIsActive(string name)
        {
            return LdcServer.Run(root => (string)LdcServer.FindDatabase(root, name).Attribute("active") != "0");
        }

        public void ActivateServer(string name)
        {
            LdcServer.Run(root => LdcServer.FindDatabase(root, name).SetAttributeValue("active", "1"));
        }

        /// <summary>Creates a database from &lt;database name datasource initialcatalog .../&gt; and &lt;settings&gt;, on the
        /// state's &lt;newdatabase&gt; skeleton (administrator user 1 with an empty password, group 1).</summary>
        public void AddDatabase2(string databaseXml, string settingsXml)
        {
            XElement given = XElement.Parse(databaseXml).DescendantsAndSelf("database").First();
            XElement settings = XElement.Parse(settingsXml);
            string name = (string)given.Attribute("name");
            LdcServer.Run(root =>
            {
                if (string.IsNullOrWhiteSpace(name) || root.Elements("ldcdatabase").Any(d => string.Equals((string)d.Attribute("name"), name, StringComparison.OrdinalIgnoreCase)))
                {
                    throw LdcServer.Error(string.Format("The database '{0}' cannot be created.", name));
                }

                XElement db = new XElement(root.Element("newdatabase"));
                db.Name = "ldcdatabase";
                foreach (XAttribute attribute in given.Attributes())
                {
                    db.SetAttributeValue(attribute.Name, attribute.Value);
                }

                foreach (XElement setting in settings.DescendantsAndSelf("setting"))
                {
                    db.Element("settings").Elements("setting").Where(s => (string)s.Attribute("name") == (string)setting.Attribute("name")).Remove();
                    db.Element("settings").Add(new XElement("setting", setting.Attributes("name"), new XAttribute("readonly", "0"), setting.Attributes("value")));
                    string setName = (string)setting.Attribute("name") ?? string.Empty;
                    if (setName.StartsWith("lang_active_", StringComparison.Ordinal))
                    {
                        string code = setName.Substring("lang_active_".Length);
                        db.Element("database").Elements("language").Where(l => (string)l.Attribute("languagecode") == code).Remove();
                        db.Element("database").AddFirst(new XElement("language", new XAttribute("languagecode", code),
                            new XAttribute("active", (string)setting.Attribute("value") == "1" ? "1" : "0"),
                            new XAttribute("default", (string)settings.Descendants("setting").Where(s => (string)s.Attribute("name") == "sys_language").Select(s => (string)s.Attribute("value")).FirstOrDefault() == code ? "1" : "0")));
                    }
                }

                // The collation is given as a language; the server's collation option for it names the SQL collation.
                XElement collation = root.Element("attributestructure").Elements("database").Elements("attribute")
                    .Where(a => (string)a.Attribute("name") == "collation").Elements("option").FirstOrDefault(o => (string)o.Attribute("value") == (string)given.Attribute("collation"));
                if (collation == null)
                {
                    throw LdcServer.Error(string.Format("The collation '{0}' is not supported.", (string)given.Attribute("collation")));
                }

                db.Element("settings").Add(new XElement("setting", new XAttribute("name", "sys_collation"), new XAttribute("readonly", "1"), new XAttribute("value", (string)collation.Attribute("name"))));
                root.Add(db);
            });
        }

        public bool DatabaseIsRegistered(string name)
        {
            return LdcServer.Run(root => root.Elements("ldcdatabase").Any(d =>
                string.Equals((string)d.Attribute("name"), name, StringComparison.OrdinalIgnoreCase) && (string)d.Attribute("registered") != "0"));
        }

        public void UnregisterDatabase(string name)
        {
            LdcServer.Run(root => LdcServer.FindDatabase(root, name).SetAttributeValue("registered", "0"));
        }

        /// <summary>Drops the SQL database: its structure, files and data are gone; the entry stays until RemoveDatabase.</summary>
        public void DropDatabase(string name)
        {
            LdcServer.Run(root => LdcServer.FindDatabase(root, name).Elements().Remove());
        }

        public void RemoveDatabase(string name)
        {
            LdcServer.Run(root => LdcServer.FindDatabase(root, name).Remove());
        }
    }
}
