/*
 * Ranks a synchronization filter's tables into priority levels beneath one chosen parent table.
 * SetParentTable picks the parent and then calls CreateHierarchy. CreateHierarchy resets every
 * table's priority, gives the parent level 1, and walks child relations one level at a time
 * through GetChildren and GetTablesFromPriority. It then closes any empty levels with
 * ShiftDownPriority. PriorityLevels reads the resulting ranks back, while the State override
 * combines the filter's own state with the dirty flag of its table collection, and Xml renders the
 * filter as a syncfilter element that holds the tables' XML.
 */
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;
using Nordalix.Database.Administration.Core;

namespace Nordalix.Database.Administration.Simple
{
    /// <summary>
    /// Represents a simple synchronization filter.
    /// </summary>
    [DataContract(IsReference = true)]
    public class SynchronizationFilter : Item, ISynchronizationFilter
    {
        /// <summary>
        /// Backing field for Name. It is serialized directly, and the Name setter compares against
        /// it to decide whether the filter becomes modified.
        /// </summary>
        [DataMember]
        internal string _name = string.Empty;

        internal SynchronizationFilter()
        {
        }

        [DataMember]
        public bool IsAutoCorrected { get; internal set; }

        /// <summary>
        /// Gets and sets the name of the synchronization filter.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                // Only a real change marks the filter as modified, so assigning the same text
                // leaves State alone. The comparison is case-sensitive and culture-sensitive.
                if (string.Compare(_name, value) != 0)
                {
                    _name = value;
                    // This goes through the State override and therefore through the rules in
                    // Item.State, so a filter that is New stays New.
                    State = ItemState.Modified;
                }
            }
        }

        [DataMember]
        public SynchronizationTable ParentTable { get; internal set; }

        /// <summary>
        /// Gets the number of priority levels in this synchronization filter.
        /// </summary>
        /// <value>
        /// The priority levels.
        /// </value>
        public int PriorityLevels
        {
            get
            {
                // Returns the highest priority among bound tables, but only when some bound table
                // sits at level 1. For example, priorities 1, 2 and 3 give 3, while 2 and 3 with
                // no level 1 give 0. Unbound tables are ignored.
                var priorityLevels = 0;
                var isParent = false;
                if (Tables != null)
                {
                    foreach (var t in Tables)
                    {
                        if (!t.IsUnbound)
                        {
                            if (t.Priority == 1)
                            {
                                isParent = true;
                            }
                            if (t.Priority > priorityLevels)
                            {
                                priorityLevels = t.Priority;
                            }
                        }
                    }
                }

                if (!isParent)
                {
                    return 0;
                }
                return priorityLevels;
            }
        }

        public override ItemState State
        {
            get
            {
                // When the filter's own state is Undefined, the tables refine it: a dirty table
                // collection makes the filter report Modified.
                if (_state == ItemState.Undefined)
                {
                    if (Tables != null)
                    {
                        if (!Tables.IsDirty)
                            return ItemState.Undefined;

                        return ItemState.Modified;
                    }
                    return ItemState.Undefined;
                }
                return _state;
            }
            internal set
            {
                // The base rules run first. Setting Undefined then clears the tables' dirty flag,
                // so the getter stops deriving Modified from them.
                base.State = value;
                if (Tables != null && value == ItemState.Undefined)
                {
                    if (Tables != null)
                    {
                        Tables.IsDirty = false;
                    }
                }
            }
        }

        [DataMember]
        public SynchronizationTableCollection Tables { get; internal set; }

        public XElement Xml
        {
            get
            {
                // Produces a syncfilter element with a name attribute, followed by the tables' XML
                // when a table collection exists.
                var xml = new XElement("syncfilter", new XAttribute("name", Name));

                if (Tables != null)
                {
                    xml.Add(Tables.Xml);
                }

                return xml;
            }
        }

        /// <summary>
        /// The initializer assigns properties in order, so setting Name can change the state, and
        /// the final State assignment passes through the transition rules. The clone's state
        /// therefore follows those rules and may differ from the source's.
        /// </summary>
        internal SynchronizationFilter Clone()
        {
            return new SynchronizationFilter
                {
                    Name = Name,
                    Id = Id,
                    Tables = Tables,
                    ParentTable = ParentTable,
                    IsAutoCorrected = IsAutoCorrected,
                    State = State
                };
        }

        private void CreateHierarchy()
        {
            // All priorities restart at 0. Tables that are never reached from the parent stay at
            // 0, and with no parent table every table stays at 0.
            foreach (var t in Tables)
            {
                t.Priority = 0;
            }

            // Start from the top by setting the parent table to have priority = 1
            // then work our way down to the leafs (the bottom-most level)
            if (ParentTable != null)
            {
                var checkedTables = new System.Collections.Generic.List<SynchronizationTable>();
                var supported = new System.Collections.Generic.List<SynchronizationTable>();

                ParentTable.Priority = 1;
                checkedTables.Add(ParentTable);

                // When the parent table's label is not one of the stand-alone labels, tables with
                // stand-alone labels are left out of the supported list and never get a level.
                // Otherwise every table is supported.
                var standAlone = !ShouldBeStandAlone(ParentTable);

                foreach (var t in Tables)
                {
                    if (!(standAlone &&  ShouldBeStandAlone(t)))
                        supported.Add(t);
                }

                // Figure out which tables are children of the parent table
                var children = GetChildren(1, supported);

                // Iterate down towards the leafs
                for (var priority = 2;
                     priority < 15 && children.Length > 0;
                     priority++)
                {
                    // Counts the tables ranked in this pass. Levels run from 2 up to at most 14,
                    // and each pass ranks the children found from the previous level.
                    var c = 0;

                    foreach (var t in children)
                    {
                        if (!checkedTables.Contains(t))
                        {
                            t.Priority = priority;
                            checkedTables.Add(t);
                            c++;
                        }
                        else
                        {
                            // A table reached again at a deeper level is moved down to that level.
                            t.Priority = priority;
                            c++;
                        }
                    }

                    // The next level's children are collected from the tables that were just given
                    // this priority.
                    children = GetChildren(priority, supported);

                    if (c == 0 || children.Length == 0)
                    {
                        break;
                    }
                }

                // Shift down when tables have been left behind
                var priorities = PriorityLevels;

                // The upper bound is the level count measured before any shifting. An empty level
                // below it means the tables above it must move up to close the gap.
                for (var priority = 2; priority <= priorities; priority++)
                {
                    if (GetTablesFromPriority(priority).Count() == 0)
                    {
                        // A zero return ends the scan. For example, with tables at 1, 2, 4 and 5,
                        // level 3 is empty: the 4 becomes 3 and the 5 becomes 4, the call returns
                        // 1, and the scan goes on to level 4.
                        if (ShiftDownPriority(priority) == 0)
                        {
                            break;
                        }
                    }
                }
            }

            // Make sure that all tables have active parents.
            if (Id < 0)
            {
                // For a filter with a negative Id, every table's parents are activated once
                // ranking is done.
                Tables.ToArray().ToList().ForEach(t => { t.Parents.ActivateAll(); });
            }
        }

        /// <summary>
        /// Deletes this synchronization filter.
        /// </summary>
        public void Delete()
        {
            // Item.State always accepts Deleted, so this switches the filter to Deleted from any
            // other state.
            if (State != ItemState.Deleted)
            {
                State = ItemState.Deleted;
            }
        }

        /// <summary>
        /// Gathers the supported children of every table at the given level into one list without
        /// duplicates.
        /// </summary>
        private SynchronizationTable[] GetChildren(int priority, System.Collections.Generic.List<SynchronizationTable> supported)
        {
            System.Collections.Generic.List<SynchronizationTable> c =
                new System.Collections.Generic.List<SynchronizationTable>();

            foreach (var t in GetTablesFromPriority(priority))
            {
                GetChildren(t, supported, c);
            }

            return c.ToArray();
        }

        private void GetChildren(SynchronizationTable table, System.Collections.Generic.List<SynchronizationTable> supported,
                                 System.Collections.Generic.List<SynchronizationTable> children)
        {
            foreach (var child in table.Children)
            {
                // A child qualifies only if it is not the filter's parent table, is in the
                // supported list and has not been collected yet. Beneath tables other than the
                // parent, a child for which IsParentTo(table) is true is also skipped.
                if (child != ParentTable && supported.Contains(child) && !children.Contains(child))
                {
                    if (table == ParentTable || !child.IsParentTo(table))
                    {
                        children.Add(child);
                    }
                }
            }
        }

        /// <summary>
        /// A zero or negative priority yields an empty array. Tables must be set, because they are
        /// enumerated directly.
        /// </summary>
        public SynchronizationTable[] GetTablesFromPriority(int priority)
        {
            System.Collections.Generic.List<SynchronizationTable> list =
                new System.Collections.Generic.List<SynchronizationTable>();
            if (priority > 0)
            {
                foreach (var t in Tables)
                {
                    if (t.Priority == priority)
                    {
                        list.Add(t);

                        // At level 1 the search stops at the first match, so at most one table is
                        // returned for that level.
                        if (t.Priority == 1)
                        {
                            break;
                        }
                    }
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Moves every table above the empty level up by one per pass until some table lands
        /// exactly on that level. It returns how many tables in the final pass did not land there.
        /// For example, with a single table at 5 and level 3 empty, the first pass makes it 4, the
        /// second makes it 3, and the call returns 0.
        /// </summary>
        private int ShiftDownPriority(int priority)
        {
            var priorityIsCorrected = false;
            var n = 0;
            var changes = -1;

            // The pass count is capped at 50, and the loop also stops once a pass moves nothing.
            while (!priorityIsCorrected && changes != 0 && n < 50)
            {
                n++;
                changes = 0;

                foreach (var t in Tables)
                {
                    if (t.Priority > priority)
                    {
                        t.Priority--;
                        if (t.Priority == priority)
                        {
                            priorityIsCorrected = true;
                        }
                        else
                        {
                            changes++;
                        }
                    }
                }
            }

            return changes;
        }

        /// <summary>
        /// Matches the label against five names without regard to case. CreateHierarchy uses the
        /// result to decide which tables take part in the hierarchy.
        /// </summary>
        private bool ShouldBeStandAlone(SynchronizationTable table)
        {
            switch (table.LabelName.ToLower())
            {
                case "category":
                case "user":
                case "office":
                case "product":
                case "article":
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Sets the parent table.
        /// </summary>
        /// <param name="key">The key.</param>
        public void SetParentTable(object key)
        {
            SynchronizationTable value = null;

            if (key != null)
            {
                // A non-null key must resolve through the table collection, or an
                // ArgumentException is thrown. A null key clears the parent table.
                value = Tables.Lookup(key);

                if (value == null)
                {
                    throw new System.ArgumentException("There is no table that matches the specified key.");
                }
            }

            var performUpdate = false;

            // An update happens only when the parent actually changes: it is set, cleared, or
            // replaced by a table with a different Id.
            if (ParentTable == null && value == null)
            {
                performUpdate = false;
            }
            else if (ParentTable == null || value == null)
            {
                performUpdate = true;
            }
            else if (ParentTable.Id != value.Id)
            {
                performUpdate = true;
            }

            if (performUpdate)
            {
                // ParentTable must be assigned before CreateHierarchy runs, because the hierarchy
                // is built from it.
                ParentTable = value;
                CreateHierarchy();
                State = ItemState.Modified;
            }
        }
    }
}
