// Stands in for the data component's database object (ProgId LDC.Database): the structure, settings and templates of
// the session's database, and data batches that UpdateBatch2 (or AddString) commits.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Nordalix.LdcComponent;

namespace Nordalix.Data.Components.Wrapper
{
    [ComVisible(true)]
    [ProgId("LDC.Database")]
    public class Database : ComponentObject
    {
        private readonly List<KeyValuePair<string, XElement>> _pending = new List<KeyValuePair<string, XElement>>();
        private int _updateMode;

        /// <summary>How external entities run (an ldcUpdateModeEnum or its int); the stand-in has none, so it is only kept.</summary>
        public object UpdateMode
        {
            get { return _updateMode; }
            set { _updateMode = Convert.ToInt32(value); }
        }

        /// <summary>The structure, &lt;database timestamp&gt;; user passwords are not handed out.</summary>
        public string get_XML(string filter)
        {
            return Read(db =>
            {
                XElement structure = new XElement(db.Element("database"));
                structure.Elements("user").Attributes("password").Remove();
                return structure;
            });
        }

        public string getTemplates()
        {
            XElement templates = LdcServer.Run(root => Own(root).Element("templates")) ?? ServerTemplates.Value;
            return templates == null ? string.Empty : templates.ToString();
        }

        public string getSettings(string filter)
        {
            return Read(db => new XElement("settings", db.Element("settings").Elements("setting")
                .Where(s => string.IsNullOrEmpty(filter) || string.Equals((string)s.Attribute("name"), filter, StringComparison.OrdinalIgnoreCase))));
        }

        /// <summary>Writes the given &lt;settings&gt;&lt;setting name value/&gt;; a read-only one is refused. Returns all settings.</summary>
        public string UpdateSettings(string xml)
        {
            LdcServer.Run(root =>
            {
                XElement settings = Own(root).Element("settings");
                foreach (XElement given in XElement.Parse(xml).DescendantsAndSelf("setting"))
                {
                    XElement setting = settings.Elements("setting").FirstOrDefault(s => string.Equals((string)s.Attribute("name"), (string)given.Attribute("name"), StringComparison.OrdinalIgnoreCase));
                    if (setting == null)
                    {
                        settings.Add(setting = new XElement("setting", new XAttribute("name", (string)given.Attribute("name")), new XAttribute("readonly", "0")));
                    }
                    else if ((string)setting.Attribute("readonly") == "1")
                    {
                        throw LdcServer.Error(string.Format("The setting '{0}' is read-only.", (string)setting.Attribute("name")));
                    }

                    setting.SetAttributeValue("value", (string)given.Attribute("value") ?? string.Empty);
                }
            });
            return getSettings(string.Empty);
        }

        public void AddDatabase(string xml)
        {
            Queue(Batches.Add, xml);
        }

        /// <summary>Queues the items and hands them back as queued.</summary>
        public string AddDatabase2(string xml)
        {
            return Queue(Batches.Add, xml).ToString();
        }

        /// <summary>Adds the items at once (with whatever is queued) and hands back the new ids.</summary>
        public string AddString(string xml)
        {
            Queue(Batches.Add, xml);
            return UpdateBatch2();
        }

        public void UpdateDatabase(string xml)
        {
            Queue(Batches.Update, xml);
        }

        public void RemoveDatabase(string xml)
        {
            Queue(Batches.Remove, xml);
        }

        /// <summary>Queues the removal of members: &lt;group idgroup&gt;&lt;user iduser/&gt;&lt;/group&gt;.</summary>
        public void RemoveMember(string xml)
        {
            Queue(Batches.RemoveMember, xml);
        }

        /// <summary>Queues a file's content: &lt;xml&gt;&lt;file idfile filetype dt:dt="bin.base64"&gt;...&lt;/file&gt;&lt;/xml&gt;.</summary>
        public void UpdateFile(string xml)
        {
            Queue(Batches.File, xml);
        }

        /// <summary>Queues a file's content; with an attribute name, sets that attribute of the file to a given value,
        /// or hands back its stored value when none is given.</summary>
        public void UpdateFile(string xml, object attribute, ref object value)
        {
            XElement batch = Queue(Batches.File, xml);
            string name = attribute as string;
            if (string.IsNullOrEmpty(name))
            {
                return;
            }

            foreach (XElement file in batch.DescendantsAndSelf("file"))
            {
                if (value != null)
                {
                    file.SetAttributeValue(name, value);
                }
                else
                {
                    XElement stored = LdcServer.Run(root => Own(root).Element("files").Elements("file")
                        .FirstOrDefault(f => (string)f.Attribute("idfile") == (string)file.Attribute("idfile")));
                    value = stored == null ? null : (string)stored.Attribute(name);
                }
            }
        }

        /// <summary>Commits what is queued, all or none; returns &lt;xml&gt;&lt;record table idold idnew/&gt;... for added items.</summary>
        public string UpdateBatch2()
        {
            var operations = _pending.ToList();
            _pending.Clear();
            return Batches.Commit(CurrentSession.Database, operations).ToString();
        }

        public object GetFile(int idfile)
        {
            return Files.Content(CurrentSession.Database, idfile);
        }

        /// <summary>Directory lookups, answered from the stand-in's own directory (see WindowsDirectory).</summary>
        public string GetDomains()
        {
            return Read(db => WindowsDirectory.Domains());
        }

        public string FindGroups(string domain, string search)
        {
            return Read(db => WindowsDirectory.Find("group", domain, search));
        }

        public string FindUsers(string domain, string search)
        {
            return Read(db => WindowsDirectory.Find("user", domain, search));
        }

        public string SynchronizeADUsers(bool commit)
        {
            return WindowsDirectory.SynchronizeUsers(CurrentSession.Database, commit).ToString();
        }

        private XElement Queue(string operation, string xml)
        {
            LdcServer.FindSession(SessionIdentifier);
            XElement batch = XElement.Parse(xml);
            _pending.Add(new KeyValuePair<string, XElement>(operation, batch));
            return batch;
        }

        private XElement Own(XElement root)
        {
            return LdcServer.FindDatabase(root, CurrentSession.Database);
        }

        private string Read(Func<XElement, XElement> read)
        {
            return LdcServer.Run(root => read(Own(root)).ToString());
        }
    }
}
