// Stands in for the data component's session object (ProgId LDC.Session): log in against the users of a named database.
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Nordalix.LdcComponent;

namespace Nordalix.Data.Components.Wrapper
{
    [ComVisible(true)]
    [ProgId("LDC.Session")]
    public class Session : ComponentObject
    {
        /// <summary>Checks the user name and password against the database's users; opens a session and acts for it.</summary>
        public string Login(string userName, string password, string database, string machine, bool exclusive, string application)
        {
            return Open(database, users => users.FirstOrDefault(u =>
                string.Equals((string)u.Attribute("username"), userName, StringComparison.OrdinalIgnoreCase)
                && ((string)u.Attribute("password") ?? string.Empty) == (password ?? string.Empty)),
                "The user name or password is incorrect.");
        }

        /// <summary>As <see cref="Login(string,string,string,string,bool,string)"/>; hands back the server that serves the session.</summary>
        public string Login(string userName, string password, string database, string machine, bool exclusive, string application, string site, ref string server, ref string siteId)
        {
            string id = Login(userName, password, database, machine, exclusive, application);
            server = Server ?? string.Empty;
            siteId = site ?? string.Empty;
            return id;
        }

        /// <summary>Logs in the current Windows account: the user whose windowsaccount is DOMAIN\name (or name).</summary>
        public string Authenticate(string database, string machine, bool exclusive, string application, string site, bool interactive)
        {
            string account = Environment.UserDomainName + "\\" + Environment.UserName;
            return Open(database, users => users.FirstOrDefault(u =>
                string.Equals((string)u.Attribute("windowsaccount"), account, StringComparison.OrdinalIgnoreCase)
                || string.Equals((string)u.Attribute("windowsaccount"), Environment.UserName, StringComparison.OrdinalIgnoreCase)),
                string.Format("The Windows account '{0}' is not a user of the database.", account));
        }

        public void Logout(string sessionIdentifier)
        {
            LdcServer.CloseSession(sessionIdentifier);
        }

        /// <summary>Rereads what the session caches; the stand-in reads the state on every call.</summary>
        public void Refresh()
        {
            LdcServer.FindSession(SessionIdentifier);
        }

        public int UserID
        {
            get { return CurrentSession.UserId; }
        }

        /// <summary>Ids of the user's groups (boxed ints).</summary>
        public object[] AllGroups
        {
            get { return CurrentSession.AllGroups.Cast<object>().ToArray(); }
        }

        /// <summary>Ids of the groups the session acts with; only the user's own groups can be set active.</summary>
        public object[] ActiveGroups
        {
            get { return CurrentSession.ActiveGroups.Cast<object>().ToArray(); }
            set
            {
                SessionState session = CurrentSession;
                session.ActiveGroups = (value ?? new object[0]).Select(Convert.ToInt32).Where(session.AllGroups.Contains).Distinct().ToArray();
            }
        }

        /// <summary>Opens a session for the active user <paramref name="pick"/> finds among the database's users, and acts for it.</summary>
        private string Open(string database, Func<System.Collections.Generic.IEnumerable<XElement>, XElement> pick, string refusal)
        {
            SessionIdentifier = LdcServer.Run(root =>
            {
                XElement db = LdcServer.FindDatabase(root, database);
                XElement user = pick(db.Element("database").Elements("user"));
                if (user == null || (string)user.Attribute("active") == "0")
                {
                    throw LdcServer.Error(refusal);
                }

                return LdcServer.OpenSession(db, user).Id;
            });
            return SessionIdentifier;
        }
    }
}
