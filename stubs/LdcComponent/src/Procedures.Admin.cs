// Stands in for the CRM database's system procedures that an admin tool calls for a database's settings and
// languages (see Procedures.cs): they read and change the database's <settings> and <language> elements of the state.
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Nordalix.LdcComponent
{
    public static partial class Procedures
    {
        /// <summary>&lt;settings&gt;&lt;setting name readonly value/&gt;... whose name is @@filter (all when empty).</summary>
        public static XElement lsp_getsettings(XElement database, ProcedureCall call)
        {
            string filter = call.Text("@@filter");
            return new XElement("settings", database.Element("settings").Elements("setting")
                .Where(s => string.IsNullOrEmpty(filter) || string.Equals((string)s.Attribute("name"), filter, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>Writes the settings of @@xml (&lt;settings&gt;&lt;setting name value/&gt;); a read-only one is refused.</summary>
        public static XElement lsp_setsettings(XElement database, ProcedureCall call)
        {
            XElement settings = database.Element("settings");
            foreach (XElement given in XElement.Parse(call.Text("@@xml") ?? "<settings/>").DescendantsAndSelf("setting"))
            {
                string name = (string)given.Attribute("name");
                XElement setting = settings.Elements("setting").FirstOrDefault(s => string.Equals((string)s.Attribute("name"), name, StringComparison.OrdinalIgnoreCase));
                if (setting != null && (string)setting.Attribute("readonly") == "1")
                {
                    throw LdcServer.Error(string.Format("The setting '{0}' is read-only.", name));
                }

                if (setting == null)
                {
                    settings.Add(setting = new XElement("setting", new XAttribute("name", name), new XAttribute("readonly", "0")));
                }

                setting.SetAttributeValue("value", (string)given.Attribute("value") ?? string.Empty);
            }

            return new XElement("data");
        }

        /// <summary>Makes @@lang the database's default language (and active); sys_language follows.</summary>
        public static XElement lsp_setdefaultlanguage(XElement database, ProcedureCall call)
        {
            XElement language = Language(database, call.Text("@@lang"));
            foreach (XElement other in database.Element("database").Elements("language"))
            {
                other.SetAttributeValue("default", other == language ? "1" : "0");
            }

            language.SetAttributeValue("active", "1");
            database.Element("settings").Elements("setting").Where(s => (string)s.Attribute("name") == "sys_language").Remove();
            database.Element("settings").Add(new XElement("setting", new XAttribute("name", "sys_language"), new XAttribute("readonly", "0"), new XAttribute("value", (string)language.Attribute("languagecode"))));
            return new XElement("data");
        }

        /// <summary>Turns @@lang on or off (@@active).</summary>
        public static XElement lsp_setlanguageactive(XElement database, ProcedureCall call)
        {
            XElement language = Language(database, call.Text("@@lang"));
            language.SetAttributeValue("active", Flag(call, "@@active") ? "1" : "0");
            return new XElement("data");
        }

        /// <summary>Makes the component reread its caches; the stand-in reads the state on every call.</summary>
        public static XElement lsp_refreshldc(XElement database, ProcedureCall call)
        {
            return new XElement("data");
        }

        private static XElement Language(XElement database, string code)
        {
            XElement language = database.Element("database").Elements("language")
                .FirstOrDefault(l => string.Equals((string)l.Attribute("languagecode"), code, StringComparison.OrdinalIgnoreCase));
            if (language == null)
            {
                throw LdcServer.Error(string.Format("The language '{0}' is not a language of the database.", code));
            }

            return language;
        }

        private static bool Flag(ProcedureCall call, string name)
        {
            string text = call.Text(name) ?? "0";
            return text == "1" || string.Equals(text, bool.TrueString, StringComparison.OrdinalIgnoreCase)
                || (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int number) && number != 0);
        }
    }
}
