// Stands in for the data component's batch engine: applies queued add/update/remove XML to a database of the state.
//
// A batch is <xml> holding one element per item, named after its table, with the id in "id" + name (<company
// idcompany="-1" name="x"/>, <table idtable="-1" name="t"/>). A negative or missing id on an add is temporary: the item
// gets the next free id, and other items of the batch naming that temporary id ("idtable"="-1") get the new one.
// Items of the structure kinds are kept in <database> (fields and strings inside their table or category); any other
// name must be a table of the structure, whose records are kept in <data> and may only carry that table's fields.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Nordalix.LdcComponent
{
    public static partial class Batches
    {
        public const string Add = "add", Update = "update", Remove = "remove", RemoveMember = "removemember", File = "file";

        /// <summary>Items kept in the structure (&lt;database&gt;) rather than as table records.</summary>
        public static readonly HashSet<string> StructureKinds = new HashSet<string>
        {
            "table", "field", "relation", "category", "string", "user", "group", "policy", "procedure", "language"
        };

        /// <summary>Structure items kept inside another item, and which.</summary>
        public static readonly Dictionary<string, string> Parents = new Dictionary<string, string>
        {
            { "field", "table" }, { "string", "category" }
        };

        /// <summary>Lowest id handed to a new item of a kind (ids up to 1000 are the system's).</summary>
        public static readonly Dictionary<string, int> FirstIds = new Dictionary<string, int>
        {
            { "table", 1001 }, { "field", 1001 }, { "relation", 1001 }, { "category", 1001 }, { "string", 1001 },
            { "user", 1001 }, { "group", 1001 }, { "policy", 1001 }, { "file", 1001 }
        };

        /// <summary>Applies the operations in order to the named database, all or none; returns &lt;xml&gt; with a
        /// &lt;record table idold idnew/&gt; per added item.</summary>
        public static XElement Commit(string databaseName, IList<KeyValuePair<string, XElement>> operations)
        {
            return LdcServer.Run(root =>
            {
                XElement live = LdcServer.FindDatabase(root, databaseName);
                XElement work = new XElement(live);
                var records = new XElement("xml");
                var newIds = new Dictionary<string, int>();
                bool structureChanged = false;
                foreach (KeyValuePair<string, XElement> operation in Expand(work, operations, newIds))
                {
                    IEnumerable<XElement> items = operation.Value.Name == "xml" ? operation.Value.Elements().ToList() : new List<XElement> { operation.Value };
                    foreach (XElement given in items)
                    {
                        XElement item = Resolve(root, work, operation.Key, given, Remap(new XElement(given), newIds), newIds, records);
                        string kind = item.Name.LocalName;
                        ApplyTemplate(work, item);
                        structureChanged |= StructureKinds.Contains(kind);
                        WindowsDirectory.ResolveAccount(item);
                        switch (operation.Key)
                        {
                            case Add: AddItem(work, item, newIds, records); break;
                            case Update: Merge(Find(work, item, true), item); break;
                            case Remove: RemoveItem(work, item); break;
                            case RemoveMember: RemoveMembers(Find(work, item, true), item); break;
                            case File: StoreFile(work, item, newIds, records); break;
                        }
                    }
                }

                if (structureChanged)
                {
                    XElement structure = work.Element("database");
                    structure.SetAttributeValue("timestamp", ((long?)structure.Attribute("timestamp") ?? 0) + 1);
                }

                live.ReplaceWith(work);
                return records;
            });
        }

        /// <summary>Adds or replaces a file (&lt;file idfile filetype ...&gt;base64&lt;/file&gt;) of a database; returns its id.</summary>
        public static int StoreFile(XElement database, XElement file, Dictionary<string, int> newIds, XElement records)
        {
            XElement files = database.Element("files");
            int id = (int?)file.Attribute("idfile") ?? 0;
            XElement existing = files.Elements("file").FirstOrDefault(f => (int)f.Attribute("idfile") == id);
            if (existing == null)
            {
                int newId;
                if (!newIds.TryGetValue("file:" + id.ToString(CultureInfo.InvariantCulture), out newId))
                {
                    newId = NextId(files.Elements("file"), "idfile", "file");
                }

                Record(records, newIds, "file", id, newId);
                file.SetAttributeValue("idfile", newId);
                files.Add(file);
                return newId;
            }

            existing.ReplaceAttributes(existing.Attributes().Where(a => file.Attribute(a.Name) == null).Concat(file.Attributes()).ToList());
            if (!string.IsNullOrEmpty(file.Value) || file.Attribute(XName.Get("dt", "urn:schemas-microsoft-com:datatypes")) != null)
            {
                existing.SetValue(file.Value);
            }

            return id;
        }

        private static void AddItem(XElement work, XElement item, Dictionary<string, int> newIds, XElement records)
        {
            string kind = item.Name.LocalName;
            int id = (int?)item.Attribute("id" + kind) ?? 0;
            XElement existing = id > 0 ? Find(work, item, false) : null;
            if (existing != null)
            {
                Merge(existing, item);
                return;
            }

            XElement container = Container(work, item);
            int newId;
            if (!newIds.TryGetValue(kind + ":" + id.ToString(CultureInfo.InvariantCulture), out newId) || Candidates(work, kind).Any(e => (int?)e.Attribute("id" + kind) == newId))
            {
                // above the ids handed or reserved for the batch's other new items of this kind
                newId = newIds.Where(p => p.Key.StartsWith(kind + ":", StringComparison.Ordinal)).Select(p => p.Value + 1)
                    .Concat(new[] { NextId(Candidates(work, kind), "id" + kind, kind) }).Max();
            }

            Record(records, newIds, kind, id, newId);
            item.SetAttributeValue("id" + kind, newId);
            if (kind == "policy" && !item.Elements("group").Any(g => (int?)g.Attribute("idgroup") == 1))
            {
                // Administrators (group 1) get full access on every new policy.
                item.Add(new XElement("group", new XAttribute("idgroup", 1), new XAttribute("access", 15)));
            }

            container.Add(item);
        }

        private static void Record(XElement records, Dictionary<string, int> newIds, string kind, int oldId, int newId)
        {
            newIds[kind + ":" + oldId.ToString(CultureInfo.InvariantCulture)] = newId;
            records.Add(new XElement("record", new XAttribute("table", kind), new XAttribute("idold", oldId), new XAttribute("idnew", newId)));
        }

        private static int NextId(IEnumerable<XElement> existing, string idAttribute, string kind)
        {
            int first;
            FirstIds.TryGetValue(kind, out first);
            return Math.Max(existing.Select(e => (int?)e.Attribute(idAttribute) ?? 0).DefaultIfEmpty(0).Max() + 1, first);
        }

        /// <summary>Replaces temporary ids given earlier in the batch ("idtable"="-1") by the new ids.</summary>
        private static XElement Remap(XElement item, Dictionary<string, int> newIds)
        {
            foreach (XAttribute attribute in item.DescendantsAndSelf().Attributes().Where(a => a.Name.LocalName.StartsWith("id", StringComparison.Ordinal)))
            {
                int newId;
                string kind = attribute.Name.LocalName.Substring(2);
                if (newIds.TryGetValue(kind + ":" + attribute.Value, out newId) || (kind == "subgroup" && newIds.TryGetValue("group:" + attribute.Value, out newId)))
                {
                    attribute.Value = newId.ToString(CultureInfo.InvariantCulture);
                }
            }

            return item;
        }

        /// <summary>Where items of this kind are kept: the structure, their parent item, or the table records.</summary>
        private static IEnumerable<XElement> Candidates(XElement work, string kind)
        {
            XElement structure = work.Element("database");
            string parent;
            if (Parents.TryGetValue(kind, out parent))
            {
                return structure.Elements(parent).Elements(kind);
            }

            if (kind == "file")
            {
                return work.Element("files").Elements(kind);
            }

            return StructureKinds.Contains(kind) ? structure.Elements(kind) : work.Element("data").Elements(kind);
        }

        private static XElement Container(XElement work, XElement item)
        {
            string kind = item.Name.LocalName;
            XElement structure = work.Element("database");
            string parent;
            if (Parents.TryGetValue(kind, out parent))
            {
                XElement owner = structure.Elements(parent).FirstOrDefault(p => (string)p.Attribute("id" + parent) == (string)item.Attribute("id" + parent));
                if (owner == null)
                {
                    throw LdcServer.Error(string.Format("The {0} has no {1} {2}.", kind, parent, (string)item.Attribute("id" + parent)));
                }

                return owner;
            }

            if (StructureKinds.Contains(kind))
            {
                return structure;
            }

            XElement table = structure.Elements("table").FirstOrDefault(t => string.Equals((string)t.Attribute("name"), kind, StringComparison.OrdinalIgnoreCase));
            if (table == null)
            {
                throw LdcServer.Error(string.Format("Invalid table name '{0}'.", kind));
            }

            string stray = item.Attributes().Select(a => a.Name.LocalName)
                .FirstOrDefault(n => n != "id" + kind && !table.Elements("field").Any(f => string.Equals((string)f.Attribute("name"), n, StringComparison.OrdinalIgnoreCase)));
            if (stray != null)
            {
                throw LdcServer.Error(string.Format("Invalid field name '{0}' in table '{1}'.", stray, kind));
            }

            return work.Element("data");
        }

        private static XElement Find(XElement work, XElement item, bool required)
        {
            string kind = item.Name.LocalName;
            string id = (string)item.Attribute("id" + kind);
            XElement found = Candidates(work, kind).FirstOrDefault(e => (string)e.Attribute("id" + kind) == id);
            if (found == null && required)
            {
                throw LdcServer.Error(string.Format("There is no {0} with id {1}.", kind, id));
            }

            if (found != null && !StructureKinds.Contains(kind) && kind != "file")
            {
                Container(work, new XElement(item.Name, item.Attributes()));
            }

            return found;
        }

        /// <summary>Sets the item's attributes and adds or updates its members (child elements, matched by name and first id).</summary>
        private static void Merge(XElement existing, XElement item)
        {
            foreach (XAttribute attribute in item.Attributes())
            {
                existing.SetAttributeValue(attribute.Name, attribute.Value);
            }

            foreach (XElement member in item.Elements())
            {
                XElement same = SameMember(existing, member);
                if (same == null)
                {
                    existing.Add(member);
                }
                else
                {
                    Merge(same, member);
                }
            }
        }

        private static void RemoveMembers(XElement existing, XElement item)
        {
            foreach (XElement member in item.Elements())
            {
                XElement same = SameMember(existing, member);
                if (same != null)
                {
                    same.Remove();
                }
            }
        }

        private static XElement SameMember(XElement existing, XElement member)
        {
            XAttribute key = member.Attributes().FirstOrDefault(a => a.Name.LocalName.StartsWith("id", StringComparison.Ordinal)
                && a.Name.LocalName != "id" + existing.Name.LocalName);
            return key == null ? null : existing.Elements(member.Name).FirstOrDefault(m => (string)m.Attribute(key.Name) == key.Value);
        }
    }
}
