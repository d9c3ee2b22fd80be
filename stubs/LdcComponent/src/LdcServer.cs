// Stands in for the CRM's data component server (LDC) and the SQL databases behind it: one in-memory state per
// process, shared by the typed wrapper (Nordalix.Data.Components.Wrapper) and the ProgId objects that 003 creates.
//
// State: one <ldc> element, first read from data/ldc.xml (embedded). Under it, server-wide <attributestructure> and one
// <ldcdatabase name datasource initialcatalog version registered active> per database, holding
//   <settings>  <setting name readonly value/>
//   <database timestamp>  the structure in the shape get_XML hands out: <language>, <category><string/>, <table><field/>,
//               <relation>, <user>, <group><group idsubgroup/><user iduser/></group>, <policy><group/></policy>, <procedure>
//   <files>     <file idfile filetype name ...>base64</file>
//   <data>      records of the database's tables (<company idcompany name/>) and of system tables (<syncfilter/>)
//   optional <attributestructure> and <templates>.
// Sessions live beside it, keyed by session id.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace Nordalix.LdcComponent
{
    /// <summary>A logged-in user of one database.</summary>
    public sealed class SessionState
    {
        public string Id { get; internal set; }
        public string Database { get; internal set; }
        public int UserId { get; internal set; }
        public string UserName { get; internal set; }
        public int[] AllGroups { get; internal set; }
        public int[] ActiveGroups { get; internal set; }
    }

    /// <summary>The stand-in's one state, and the errors it raises as the component does (COMException with an HRESULT).</summary>
    public static class LdcServer
    {
        public const int DatabaseNotFound = -2130492517;
        public const int ProcedureNotFound = -2147217887;
        public const int Failed = -2147467259;

        private static readonly object Sync = new object();
        private static readonly Dictionary<string, SessionState> Sessions = new Dictionary<string, SessionState>();
        private static XElement _root;

        /// <summary>Reads one of the stand-in's data files (data/<paramref name="name"/>, embedded) as it ships.</summary>
        public static XElement LoadData(string name)
        {
            using (Stream stream = typeof(LdcServer).Assembly.GetManifestResourceStream("Nordalix.LdcComponent." + name))
            {
                return XElement.Load(stream);
            }
        }

        /// <summary>Runs <paramref name="work"/> on the state under the server's lock.</summary>
        public static T Run<T>(Func<XElement, T> work)
        {
            lock (Sync)
            {
                if (_root == null)
                {
                    _root = LoadData("ldc.xml");
                }

                return work(_root);
            }
        }

        public static void Run(Action<XElement> work)
        {
            Run<object>(root => { work(root); return null; });
        }

        public static COMException Error(string message, int hresult = Failed)
        {
            return new COMException(message, hresult);
        }

        /// <summary>The database's element (&lt;ldcdatabase&gt;); call under <see cref="Run{T}"/>.</summary>
        public static XElement FindDatabase(XElement root, string name)
        {
            XElement database = root.Elements("ldcdatabase")
                .FirstOrDefault(d => string.Equals((string)d.Attribute("name"), name, StringComparison.OrdinalIgnoreCase));
            if (database == null)
            {
                throw Error(string.Format("The database '{0}' is not registered on the server.", name), DatabaseNotFound);
            }

            return database;
        }

        /// <summary>The session with this id; throws for an unknown or ended one.</summary>
        public static SessionState FindSession(string sessionIdentifier)
        {
            lock (Sync)
            {
                SessionState session;
                if (string.IsNullOrEmpty(sessionIdentifier) || !Sessions.TryGetValue(sessionIdentifier, out session))
                {
                    throw Error("The session is not valid.");
                }

                return session;
            }
        }

        internal static SessionState OpenSession(XElement database, XElement user)
        {
            int userId = (int)user.Attribute("iduser");
            int[] groups = GroupsOf(database.Element("database"), userId);
            var session = new SessionState
            {
                Id = Guid.NewGuid().ToString("B").ToUpperInvariant(),
                Database = (string)database.Attribute("name"),
                UserId = userId,
                UserName = (string)user.Attribute("username"),
                AllGroups = groups,
                ActiveGroups = groups
            };
            lock (Sync)
            {
                Sessions.Add(session.Id, session);
            }

            return session;
        }

        internal static void CloseSession(string sessionIdentifier)
        {
            lock (Sync)
            {
                Sessions.Remove(sessionIdentifier ?? string.Empty);
            }
        }

        /// <summary>Ids of the groups holding the user, directly or through a subgroup.</summary>
        private static int[] GroupsOf(XElement structure, int userId)
        {
            var found = new HashSet<int>(structure.Elements("group")
                .Where(g => g.Elements("user").Any(u => (int?)u.Attribute("iduser") == userId))
                .Select(g => (int)g.Attribute("idgroup")));
            bool grown = true;
            while (grown)
            {
                grown = false;
                foreach (XElement g in structure.Elements("group"))
                {
                    if (g.Elements("group").Any(s => found.Contains((int?)s.Attribute("idsubgroup") ?? 0)) && found.Add((int)g.Attribute("idgroup")))
                    {
                        grown = true;
                    }
                }
            }

            return found.OrderBy(i => i).ToArray();
        }
    }
}
