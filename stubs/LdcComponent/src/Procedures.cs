// Stands in for the stored procedures of the CRM's SQL database. Each is a public static method of this (partial) class
// named as the procedure, taking the database's element of the state and a ProcedureCall, and returning the data set as
// one XML root; more procedures are added as methods in further files of this class.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Nordalix.LdcComponent
{
    /// <summary>The values a procedure is called with (changed in place for in/out parameters) and its return value.</summary>
    public sealed class ProcedureCall
    {
        public ProcedureCall(IDictionary<string, object> values)
        {
            Values = new Dictionary<string, object>(values, StringComparer.OrdinalIgnoreCase);
        }

        public Dictionary<string, object> Values { get; private set; }

        public int ReturnValue { get; set; }

        public string Text(string name)
        {
            object value;
            return Values.TryGetValue(name, out value) && value != null ? Convert.ToString(value, CultureInfo.InvariantCulture) : null;
        }
    }

    public static partial class Procedures
    {
        /// <summary>Runs the named procedure on the database under the state's lock.</summary>
        public static XElement Execute(string databaseName, string procedureName, ProcedureCall call)
        {
            MethodInfo method = typeof(Procedures).GetMethods(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(m => string.Equals(m.Name, procedureName, StringComparison.OrdinalIgnoreCase) && m.GetParameters().Length == 2);
            return LdcServer.Run(root =>
            {
                XElement database = LdcServer.FindDatabase(root, databaseName);
                if (method == null)
                {
                    throw LdcServer.Error(string.Format("Could not find stored procedure '{0}'.", procedureName), LdcServer.ProcedureNotFound);
                }

                CheckValues(database, procedureName, call);
                try
                {
                    return (XElement)method.Invoke(null, new object[] { database, call });
                }
                catch (TargetInvocationException exception)
                {
                    throw exception.InnerException;
                }
            });
        }

        /// <summary>Checks the values against the procedure's &lt;procedure&gt;&lt;parameter name datatype length/&gt; definition in
        /// the structure, when it has one, failing as the database's provider does.</summary>
        private static void CheckValues(XElement database, string procedureName, ProcedureCall call)
        {
            XElement definition = database.Element("database").Elements("procedure")
                .FirstOrDefault(p => string.Equals((string)p.Attribute("name"), procedureName, StringComparison.OrdinalIgnoreCase));
            if (definition == null)
            {
                return;
            }

            foreach (KeyValuePair<string, object> value in call.Values)
            {
                XElement parameter = definition.Elements("parameter")
                    .FirstOrDefault(p => string.Equals((string)p.Attribute("name"), value.Key, StringComparison.OrdinalIgnoreCase));
                if (parameter == null)
                {
                    throw LdcServer.Error(string.Format("Procedure or function {0} has too many arguments specified.", procedureName), -2147217900);
                }

                string type = (string)parameter.Attribute("datatype");
                int? length = (int?)parameter.Attribute("length");
                string text = Convert.ToString(value.Value, CultureInfo.InvariantCulture) ?? string.Empty;
                if (value.Value != null && type == "nvarchar" && length.HasValue && text.Length > length.Value)
                {
                    throw LdcServer.Error("Multiple-step OLE DB operation generated errors. Check each OLE DB status value, if available. No work was done.", -2147217887);
                }

                decimal number;
                bool numeric = type == "int" || type == "float" || type == "decimal" || type == "bit";
                if (value.Value != null && numeric && !(value.Value is bool) && !decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                {
                    throw LdcServer.Error(string.Format("Error converting data type nvarchar to {0}.", type), -2147217913);
                }
            }
        }

        /// <summary>The records of a table of the database's structure (@@table); their number in @@count.</summary>
        public static XElement csp_getrecords(XElement database, ProcedureCall call)
        {
            string table = call.Text("@@table");
            if (!database.Element("database").Elements("table").Any(t => string.Equals((string)t.Attribute("name"), table, StringComparison.OrdinalIgnoreCase)))
            {
                throw LdcServer.Error(string.Format("Invalid table name '{0}'.", table));
            }

            var data = new XElement("data", database.Element("data").Elements().Where(r => string.Equals(r.Name.LocalName, table, StringComparison.OrdinalIgnoreCase)));
            call.Values["@@count"] = data.Elements().Count();
            return data;
        }

        /// <summary>Adds a synchronization filter (@@name, @@filter XML); hands back its id in @@idsyncfilter.</summary>
        public static XElement lsp_syncaddfilter(XElement database, ProcedureCall call)
        {
            string name = call.Text("@@name");
            XElement data = database.Element("data");
            if (string.IsNullOrWhiteSpace(name) || data.Elements("syncfilter").Any(f => string.Equals((string)f.Attribute("name"), name, StringComparison.OrdinalIgnoreCase)))
            {
                throw LdcServer.Error(string.Format("A synchronization filter needs a name of its own: '{0}'.", name));
            }

            int id = data.Elements("syncfilter").Select(f => (int)f.Attribute("idsyncfilter")).DefaultIfEmpty(0).Max() + 1;
            string filter = call.Text("@@filter");
            data.Add(new XElement("syncfilter", new XAttribute("idsyncfilter", id), new XAttribute("name", name),
                string.IsNullOrEmpty(filter) ? null : XElement.Parse(filter)));
            call.Values["@@idsyncfilter"] = id;
            return new XElement("data");
        }

        /// <summary>&lt;data&gt;&lt;syncfilternames&gt;&lt;syncfiltername idsyncfilter&gt;name&lt;/syncfiltername&gt;...</summary>
        public static XElement lsp_syncgetfilters(XElement database, ProcedureCall call)
        {
            return new XElement("data", new XElement("syncfilternames", database.Element("data").Elements("syncfilter")
                .Select(f => new XElement("syncfiltername", f.Attributes("idsyncfilter"), (string)f.Attribute("name")))));
        }
    }
}
