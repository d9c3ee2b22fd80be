// Stands in for the offline-synchronization procedures of the CRM's SQL database, over the database's <data>:
//   <syncfilter idsyncfilter name><syncfilter name><synccondition .../>...</syncfilter></syncfilter>  (as lsp_syncaddfilter keeps it)
//   <syncclient idsyncclient syncclientid username computername fullname inactive increment seed lastsyncbegin
//               lastsyncend lastsyncstatus>[details of its offline database as child elements]</syncclient>
//   <synctransaction syncclientid date .../>  one per synchronization run, for the transaction log.
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Nordalix.LdcComponent
{
    public static partial class Procedures
    {
        /// <summary>The filter @@idsyncfilter: &lt;data&gt;&lt;syncfilter idsyncfilter name&gt;&lt;synccondition/&gt;...; an unknown id gives &lt;data/&gt;.</summary>
        public static XElement lsp_syncgetfilter(XElement database, ProcedureCall call)
        {
            XElement filter = SyncFilter(database, call, false);
            return new XElement("data", filter == null ? null
                : new XElement("syncfilter", filter.Attributes(), filter.Elements("syncfilter").Elements()));
        }

        /// <summary>Renames the filter @@idsyncfilter to @@name and replaces its conditions by @@filter.</summary>
        public static XElement lsp_syncupdatefilter(XElement database, ProcedureCall call)
        {
            XElement filter = SyncFilter(database, call, true);
            string name = call.Text("@@name");
            if (string.IsNullOrWhiteSpace(name) || filter.Parent.Elements("syncfilter").Any(f => f != filter
                && string.Equals((string)f.Attribute("name"), name, StringComparison.OrdinalIgnoreCase)))
            {
                throw LdcServer.Error(string.Format("A synchronization filter needs a name of its own: '{0}'.", name));
            }

            string conditions = call.Text("@@filter");
            filter.SetAttributeValue("name", name);
            filter.ReplaceNodes(string.IsNullOrEmpty(conditions) ? null : XElement.Parse(conditions));
            return new XElement("data");
        }

        public static XElement lsp_syncremovefilter(XElement database, ProcedureCall call)
        {
            SyncFilter(database, call, true).Remove();
            return new XElement("data");
        }

        /// <summary>&lt;data&gt;&lt;synchronizationclients&gt;&lt;synchronizationclient idsyncclient syncclientid .../&gt;...</summary>
        public static XElement lsp_syncgetsyncclients(XElement database, ProcedureCall call)
        {
            return new XElement("data", new XElement("synchronizationclients", database.Element("data").Elements("syncclient")
                .Select(c => new XElement("synchronizationclient", c.Attributes()))));
        }

        /// <summary>Removes the client @@syncclientid of the user @@user.</summary>
        public static XElement lsp_removesyncclient(XElement database, ProcedureCall call)
        {
            XElement client = SyncClient(database, call.Text("@@syncclientid"));
            if (client == null || !string.Equals((string)client.Attribute("username"), call.Text("@@user"), StringComparison.OrdinalIgnoreCase))
            {
                throw LdcServer.Error(string.Format("The user '{0}' has no synchronization client '{1}'.", call.Text("@@user"), call.Text("@@syncclientid")));
            }

            client.Remove();
            return new XElement("data");
        }

        /// <summary>&lt;data&gt;&lt;details syncclientid username computername lastsyncend ...&gt; with what the client's record holds
        /// of its offline database; an unknown client gives &lt;data/&gt;.</summary>
        public static XElement lsp_syncgetofflinedatabasedetails(XElement database, ProcedureCall call)
        {
            XElement client = SyncClient(database, call.Text("@@syncclientid"));
            return new XElement("data", client == null ? null : new XElement("details", client.Attributes(), client.Elements()));
        }

        /// <summary>&lt;data&gt;&lt;synctransaction .../&gt;... of the last @@days days, newest first.</summary>
        public static XElement lsp_syncgettransactionslog(XElement database, ProcedureCall call)
        {
            DateTime from = DateTime.Now.Date.AddDays(-Convert.ToInt32(call.Values["@@days"], CultureInfo.InvariantCulture));
            return new XElement("data", database.Element("data").Elements("synctransaction")
                .Where(t => (DateTime)t.Attribute("date") >= from)
                .OrderByDescending(t => (DateTime)t.Attribute("date")));
        }

        private static XElement SyncFilter(XElement database, ProcedureCall call, bool required)
        {
            string id = call.Text("@@idsyncfilter");
            XElement filter = database.Element("data").Elements("syncfilter").FirstOrDefault(f => (string)f.Attribute("idsyncfilter") == id);
            if (filter == null && required)
            {
                throw LdcServer.Error(string.Format("There is no synchronization filter with id {0}.", id));
            }

            return filter;
        }

        private static XElement SyncClient(XElement database, string syncclientid)
        {
            return database.Element("data").Elements("syncclient")
                .FirstOrDefault(c => string.Equals((string)c.Attribute("syncclientid"), syncclientid, StringComparison.OrdinalIgnoreCase));
        }
    }
}
