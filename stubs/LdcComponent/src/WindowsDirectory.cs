// Stands in for the Windows directory (Active Directory) that the data component's server searches: a small directory
// of its own, read once from data/directory.xml (embedded): <domain name default group user> holding
// <group|user objectSid sAMAccountName displayName/>.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Nordalix.LdcComponent
{
    public static class WindowsDirectory
    {
        private static readonly Lazy<XElement> Root = new Lazy<XElement>(() => LdcServer.LoadData("directory.xml"));

        /// <summary>&lt;domains&gt;&lt;domain name default group user/&gt;...</summary>
        public static XElement Domains()
        {
            return new XElement("domains", Root.Value.Elements("domain").Select(d => new XElement("domain", d.Attributes())));
        }

        /// <summary>The groups or users (<paramref name="kind"/>) of the domain whose name starts with <paramref name="domain"/>
        /// whose account or display name holds <paramref name="search"/> (* for any text); a domain not searchable for
        /// them is refused.</summary>
        public static XElement Find(string kind, string domain, string search)
        {
            XElement found = Root.Value.Elements("domain").FirstOrDefault(d => ((string)d.Attribute("name")).StartsWith(domain ?? string.Empty, StringComparison.OrdinalIgnoreCase));
            if (found == null || (string)found.Attribute(kind) != "1")
            {
                throw LdcServer.Error(string.Format("The domain '{0}' cannot be searched for {1}s.", domain, kind));
            }

            string[] parts = (search ?? string.Empty).Split(new[] { '*' }, StringSplitOptions.RemoveEmptyEntries);
            return new XElement(kind + "s", found.Elements(kind).Where(a => parts.All(p =>
                ((string)a.Attribute("sAMAccountName")).IndexOf(p, StringComparison.OrdinalIgnoreCase) >= 0
                || ((string)a.Attribute("displayName")).IndexOf(p, StringComparison.OrdinalIgnoreCase) >= 0)));
        }

        /// <summary>The account (DOMAIN\name) and display name of a SID, or null when the directory has no such SID.</summary>
        public static string[] Account(string sid)
        {
            XElement account = Root.Value.Descendants().FirstOrDefault(a => string.Equals((string)a.Attribute("objectSid"), sid, StringComparison.OrdinalIgnoreCase));
            return account == null ? null : new[] { (string)account.Parent.Attribute("name") + "\\" + (string)account.Attribute("sAMAccountName"), (string)account.Attribute("displayName") };
        }

        /// <summary>Gives a user or group item of a batch that names a SID (sid="...") the account the SID has in the
        /// directory (windowsaccount), as the component's server does when it stores the SID.</summary>
        public static void ResolveAccount(XElement item)
        {
            string sid = (string)item.Attribute("sid");
            if (sid != null && (item.Name == "user" || item.Name == "group"))
            {
                string[] account = Account(sid);
                item.SetAttributeValue("windowsaccount", account == null ? string.Empty : account[0]);
            }
        }

        /// <summary>The database's users tied to a SID whose account in the directory differs from the one they hold:
        /// &lt;users&gt;&lt;user objectSid windowsAccount displayName/&gt;; with <paramref name="commit"/> their accounts are updated.</summary>
        public static XElement SynchronizeUsers(string databaseName, bool commit)
        {
            var changed = new List<XElement>();
            var updates = new XElement("xml");
            LdcServer.Run(root =>
            {
                foreach (XElement user in LdcServer.FindDatabase(root, databaseName).Element("database").Elements("user")
                    .Where(u => !string.IsNullOrEmpty((string)u.Attribute("sid"))))
                {
                    string[] account = Account((string)user.Attribute("sid"));
                    if (account != null && !string.Equals((string)user.Attribute("windowsaccount"), account[0], StringComparison.OrdinalIgnoreCase))
                    {
                        changed.Add(new XElement("user", new XAttribute("objectSid", (string)user.Attribute("sid")),
                            new XAttribute("windowsAccount", account[0]), new XAttribute("displayName", account[1])));
                        updates.Add(new XElement("user", user.Attribute("iduser"), new XAttribute("windowsaccount", account[0])));
                    }
                }
            });
            if (commit && updates.HasElements)
            {
                Batches.Commit(databaseName, new List<KeyValuePair<string, XElement>> { new KeyValuePair<string, XElement>(Batches.Update, updates) });
            }

            return new XElement("users", changed);
        }
    }
}
