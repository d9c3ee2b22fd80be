/*
 * Holds the parent relations of one synchronization table. Each relation is keyed by an Id, and
 * the relations can be filtered, activated and written out. Activation by table and field resolves
 * the table through the owning filter's table collection, builds a key from the table name, a dot
 * and the field, and flips the matching entry's active flag. The XML overload reads those two
 * values from a parent element. The ActiveParents, EnabledParents and InactiveParents views are
 * empty for stand-alone tables and for the table at priority 1, and Xml emits only the active
 * parents of an active table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;
using Nordalix.Database.Administration.Core.Utils;

namespace Nordalix.Database.Administration.Simple
{
    /// <summary>
    /// Represents a collection of parent-child relations in a
    /// synchronization filter.
    /// </summary>
    [DataContract(IsReference = true)]
    public class SynchronizationParentCollection
    {
        /// <summary>
        /// Relation entries. Insert keeps their Ids unique, ignoring case, which Lookup relies on.
        /// </summary>
        [DataMember]
        internal List<SynchronizationParent> _items =
            new List<SynchronizationParent>();

        /// <summary>
        /// Both the table and its filter are required, since Filter and the Activate and Deactivate
        /// methods reach the filter through Table.
        /// </summary>
        internal SynchronizationParentCollection(SynchronizationTable table)
        {
            if (table == null)
            {
                throw new ArgumentException("table must be specified.");
            }
            if (table.Filter == null)
            {
                throw new ArgumentException("table.Filter must be specified.");
            }
            Table = table;
        }

        /// <summary>
        /// Gets the active parents.
        /// </summary>
        /// <returns>
        /// A collection of parents.
        /// </returns>
        /// <value>
        /// The active parents.
        /// </value>
        public SynchronizationParent[] ActiveParents
        {
            get
            {
                // Active parents are reported only for an active table that is neither stand-alone
                // nor at priority 1.
                if (Table.IsActive && !Table.IsStandAlone && Table.Priority != 1)
                {
                    return _items.Where(p => p.IsActive).ToArray();
                }
                return new SynchronizationParent[] {};
            }
        }

        /// <summary>
        /// Gets the number of parents in the collection.
        /// </summary>
        public int Count
        {
            get { return _items.Count; }
        }

        /// <summary>
        /// Gets the enabled parents.
        /// </summary>
        /// <returns>
        /// A collection of parents.
        /// </returns>
        /// <value>
        /// The enabled parents.
        /// </value>
        public SynchronizationParent[] EnabledParents
        {
            get
            {
                // Unlike the active views, this view does not require the table itself to be
                // active.
                if (!Table.IsStandAlone && Table.Priority != 1)
                {
                    return _items.Where(p => p.IsEnabled).ToArray();
                }
                return new SynchronizationParent[] {};
            }
        }

        public SynchronizationFilter Filter
        {
            get { return Table.Filter; }
        }

        /// <summary>
        /// Gets the inactive parents.
        /// </summary>
        /// <returns>
        /// A collection of parents.
        /// </returns>
        /// <value>
        /// The enabled parents.
        /// </value>
        public SynchronizationParent[] InactiveParents
        {
            get
            {
                if (Table.IsActive && !Table.IsStandAlone && Table.Priority != 1)
                {
                    // Inactive here means enabled but not active, so disabled parents never appear
                    // in this view.
                    return _items.Where(p => p.IsEnabled && !p.IsActive).ToArray();
                }
                return new SynchronizationParent[] {};
            }
        }

        public bool IsActive
        {
            // True as soon as any entry is active. It does not depend on the table's own state.
            get { return _items.Any(p => p.IsActive); }
        }

        internal bool IsDirty
        {
            get
            {
                if (_items != null)
                {
                    return _items.Any(p => p.IsDirty);
                }
                return false;
            }
            set
            {
                // Assigning false clears every entry's flag. Assigning true has no effect.
                if (!value && _items != null)
                {
                    _items.ToList().ForEach(p => p.IsDirty = false);
                }
            }
        }

        [DataMember]
        public SynchronizationTable Table { get; internal set; }

        /// <summary>
        /// Gets the Xml representation of the collection.
        /// </summary>
        /// <value>
        /// The Xml representation of the collection.
        /// </value>
        public XElement Xml
        {
            get
            {
                // Returns null when the table is inactive or none of its parents is active, so
                // callers get either a non-empty parents element or nothing.
                if (Table.IsActive)
                {
                    var xml = new XElement("parents");
                    foreach (var p in this)
                    {
                        if (p.IsActive)
                        {
                            xml.Add(p.Xml);
                        }
                    }
                    if (xml.Nodes().Count() > 0)
                    {
                        return xml;
                    }
                }

                return null;
            }
        }

        public void Activate(object table, string field)
        {
            var t = Filter.Tables.Lookup(table);
            if (t != null && !string.IsNullOrWhiteSpace(field))
            {
                // Keys take the form table name, dot, field. For example, a table named company
                // with field coworker gives company.coworker. An unknown table, an empty field or
                // an unmatched key changes nothing.
                var p = Lookup(string.Format("{0}.{1}", t.Name, field));
                if (p != null)
                {
                    p.IsActive = true;
                }
            }
        }

        internal void Activate(XElement source)
        {
            if (source == null)
            {
                return;
            }

            // Elements not named parent, in any letter case, are ignored. Only the idtable and
            // field attributes are read.
            if (string.Compare(source.Name.ToString(), "parent",
                               StringComparison.CurrentCultureIgnoreCase) != 0)
            {
                return;
            }

            Activate(source.GetAttributeValueString("idtable"), source.GetAttributeValueString("field"));
        }

        public void ActivateAll()
        {
            foreach (var p in this)
            {
                p.IsActive = true;
            }
        }

        public void Deactivate(object table, string field)
        {
            var t = Filter.Tables.Lookup(table);
            if (t != null && !string.IsNullOrWhiteSpace(field))
            {
                // Mirrors Activate: the same key construction and lookup, but the matching entry's
                // flag is cleared instead of set.
                var p = Lookup(string.Format("{0}.{1}", t.Name, field));
                if (p != null)
                {
                    p.IsActive = false;
                }
            }
        }

        public void DeactivateAll()
        {
            foreach (var p in this)
            {
                p.IsActive = false;
            }
        }

        /// <summary>
        /// Returning the list's enumerator is what lets foreach walk this collection, as Xml,
        /// ActivateAll and DeactivateAll do.
        /// </summary>
        public List<SynchronizationParent>.Enumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        internal void Insert(SynchronizationParent parent)
        {
            // A parent whose Id already exists, ignoring case, is silently skipped. This keeps
            // Lookup's SingleOrDefault from finding two matches.
            var p = Lookup(parent.Id);
            if (p == null)
            {
                _items.Add(parent);
            }
        }

        internal SynchronizationParent Lookup(string key)
        {
            // Matching ignores case under the current culture. SingleOrDefault returns null when
            // nothing matches and throws InvalidOperationException when more than one entry
            // matches.
            return _items.SingleOrDefault(i => string.Compare(i.Id, key,
                                              StringComparison.
                                              CurrentCultureIgnoreCase) == 0);
        }
    }
}
