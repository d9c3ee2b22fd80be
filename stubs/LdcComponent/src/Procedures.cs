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
