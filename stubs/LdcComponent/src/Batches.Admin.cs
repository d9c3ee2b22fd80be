// Stands in for how the data component's batch engine reads the structure batches of an admin tool (see Batches.cs):
// - items of a kind kept inside another are sent wrapped in their owner (<category idcategory><string .../></category>,
//   <table><field .../></table>) and are applied as items of their own;
// - members are sent in an owner without its id (<group><user idgroup iduser/></group>, <policy><group idpolicy
//   idgroup access/></policy>): the owner named by the member gets them added, updated or (on a remove) removed;
// - a new relation names its two fields (<relation idrelation idfield1 idfield2/>) and is kept as
//   <relation idrelation><field idrelation idfield side/>...</relation>, and goes when one of its fields is removed;
// - every temporary id of a batch gets its new id before the batch is applied, so items may name items that come
//   later in it, by id attribute (idtable, idgroup, ...) or by an attribute whose source in the attribute structure
//   is another kind (a table's localname names a string, its icon a file stored by UpdateFile); a temporary string id
//   the batch holds no string for (an item saved without a display name) gets a new, empty string in the category
//   the attribute's sourceprm names;
// - an item whose databasetemplate names a template (of those getTemplates serves) gets the template's plain attribute
//   values for the attributes the batch leaves out.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Nordalix.LdcComponent
{
    public static partial class Batches
    {
        /// <summary>The operations with wrapped items unwrapped and new relations in the structure's shape; reserves the
        /// new id of every temporary id the added items carry.</summary>
        private static List<KeyValuePair<string, XElement>> Expand(XElement work, IEnumerable<KeyValuePair<string, XElement>> operations, Dictionary<string, int> newIds)
        {
            var expanded = new List<KeyValuePair<string, XElement>>();
            var next = new Dictionary<string, int>();
            foreach (KeyValuePair<string, XElement> operation in operations)
            {
                IEnumerable<XElement> given = operation.Value.Name == "xml" ? operation.Value.Elements() : new[] { operation.Value };
                var items = new XElement("xml", given.SelectMany(Unwrap).OrderBy(i => operation.Key == Add && Parents.ContainsKey(i.Name.LocalName) ? 1 : 0));
                expanded.Add(new KeyValuePair<string, XElement>(operation.Key, items));
                foreach (XElement item in items.Elements().Where(i => (operation.Key == Add || operation.Key == File) && !IsMemberWrapper(i)))
                {
                    string kind = item.Name.LocalName;
                    int id = (int?)item.Attribute("id" + kind) ?? 0;
                    string key = kind + ":" + id.ToString(CultureInfo.InvariantCulture);
                    if (id <= 0 && !newIds.ContainsKey(key))
                    {
                        int last;
                        newIds[key] = next[kind] = next.TryGetValue(kind, out last) ? last + 1 : NextId(Candidates(work, kind), "id" + kind, kind);
                    }
                }
            }

            return expanded;
        }

        private static IEnumerable<XElement> Unwrap(XElement item)
        {
            string kind = item.Name.LocalName;
            List<XElement> inner = item.Elements().Where(e => Parents.ContainsKey(e.Name.LocalName) && Parents[e.Name.LocalName] == kind).ToList();
            if (inner.Count == 0)
            {
                if (kind == "relation" && item.Attribute("idfield1") != null)
                {
                    item = new XElement(item);
                    for (int side = 1; side <= 2; side++)
                    {
                        XAttribute field = item.Attribute("idfield" + side);
                        item.Add(new XElement("field", item.Attributes("idrelation"), new XAttribute("idfield", field.Value), new XAttribute("side", side)));
                        field.Remove();
                    }
                }

                return new[] { item };
            }

            foreach (XElement child in inner.Where(c => c.Attribute("id" + kind) == null))
            {
                child.SetAttributeValue("id" + kind, (string)item.Attribute("id" + kind));
            }

            return item.Attributes().Any(a => a.Name.LocalName != "id" + kind) ? inner.Concat(new[] { new XElement(item.Name, item.Attributes()) }) : inner;
        }

        private static bool IsMemberWrapper(XElement item)
        {
            string id = "id" + item.Name.LocalName;
            return item.Attribute(id) == null && item.Elements().Any(m => m.Attribute(id) != null);
        }

        /// <summary>Removes the item, or only the members it holds; a relation goes with its fields.</summary>
        private static void RemoveItem(XElement work, XElement item)
        {
            XElement existing = Find(work, item, true);
            if (item.HasElements)
            {
                RemoveMembers(existing, item);
                return;
            }

            existing.Remove();
            if (item.Name.LocalName == "field")
            {
                work.Element("database").Elements("relation").Where(r => r.Elements("field").Any(f => (string)f.Attribute("idfield") == (string)item.Attribute("idfield"))).Remove();
            }
        }

        /// <summary>Keeps the temporary id of an added item (AddItem records it), gives a member wrapper the id of the
        /// owner its members name, and replaces temporary ids in the attributes that refer to other items by their source.</summary>
        private static XElement Resolve(XElement root, XElement work, string operation, XElement given, XElement item, Dictionary<string, int> newIds, XElement records)
        {
            string kind = item.Name.LocalName;
            if (operation == Add && given.Attribute("id" + kind) != null)
            {
                item.SetAttributeValue("id" + kind, (string)given.Attribute("id" + kind));
            }

            if (IsMemberWrapper(item))
            {
                item.SetAttributeValue("id" + kind, (string)item.Elements().Select(m => m.Attribute("id" + kind)).First(a => a != null));
            }

            XElement structure = work.Element("attributestructure") ?? root.Element("attributestructure");
            XElement stored = Candidates(work, kind).FirstOrDefault(e => (string)e.Attribute("id" + kind) == (string)item.Attribute("id" + kind)) ?? item;
            XElement definition = structure.Elements(kind).FirstOrDefault(d => d.Attributes().All(a => (string)(item.Attribute(a.Name) ?? stored.Attribute(a.Name)) == a.Value))
                ?? structure.Elements(kind).FirstOrDefault();
            foreach (XElement attribute in definition == null ? Enumerable.Empty<XElement>() : definition.Elements("attribute"))
            {
                string source = ((string)attribute.Attribute("source") ?? string.Empty).Replace("multicategory", "category");
                XAttribute value = item.Attribute((string)attribute.Attribute("name"));
                int newId;
                if (value != null && newIds.TryGetValue(source + ":" + value.Value, out newId))
                {
                    value.Value = newId.ToString(CultureInfo.InvariantCulture);
                }
                else if (value != null && source == "string" && int.TryParse(value.Value, out newId) && newId < 0)
                {
                    AddItem(work, new XElement("string", new XAttribute("idstring", newId), new XAttribute("idcategory", (string)attribute.Attribute("sourceprm"))), newIds, records);
                    value.Value = newIds["string:" + value.Value].ToString(CultureInfo.InvariantCulture);
                }
            }

            return item;
        }

        private static void ApplyTemplate(XElement work, XElement item)
        {
            string name = (string)item.Attribute("databasetemplate");
            XElement template = string.IsNullOrEmpty(name) ? null : (work.Element("templates") ?? ServerTemplates.Value).Descendants(item.Name)
                .FirstOrDefault(t => (string)t.Attribute("name") == name && t.Element("attributes") != null);
            foreach (XElement attribute in template == null ? Enumerable.Empty<XElement>() : template.Element("attributes").Elements("attribute"))
            {
                if (attribute.Attribute("defaultvalue") != null && item.Attribute((string)attribute.Attribute("name")) == null)
                {
                    item.SetAttributeValue((string)attribute.Attribute("name"), (string)attribute.Attribute("defaultvalue"));
                }
            }
        }
    }
}
