/*
 * List of ITable with first-match lookups by TableType or by name against Id, Name and
 * DisplayName, ignoring case; the Contains overloads just test a Lookup for null, and the virtual
 * Lookup methods let subclasses replace the search.
 */
using System;
using System.Collections.Generic;
using Nordalix.Satsuma.Utility.Core;

namespace Nordalix.Satsuma.Data
{
    public abstract class TablesBase : List<ITable>
    {
        // Constructor
        protected TablesBase()
        {}

        // Method(s)
        public bool Contains(TableType type)
        {
            return (Lookup(type) != null);
        }

        public bool Contains(string name)
        {
            return (Lookup(name, LookupBy.Any) != null);
        }

        public bool Contains(string name, LookupBy key)
        {
            return Lookup(name, key) != null;
        }

        // Return first table of a type
        public virtual ITable Lookup(TableType type)
        {
            foreach (ITable table in this)
                if (table.Type == type)
                    return table;

            return null;
        }

        // Return first table where [name] match either id, name or display name
        public virtual ITable Lookup(string name)
        {
            return Lookup(name, LookupBy.Any);
        }

        // Return first table where [name] match either id, name or display name
        public virtual ITable Lookup(string name, LookupBy key)
        {
            // Null or empty names return null before any scan.
            if (string.IsNullOrEmpty(name))
                return null;

            // Tables are checked in list order and, within one table, Id before Name before
            // DisplayName, only for flags set in key; the first table with any enabled match wins,
            // even if a later table matches by Id.
            foreach (ITable table in this)
            {
                if ((key & LookupBy.Id) == LookupBy.Id && string.Compare(name, table.Id, true) == 0)
                    return table;
                else if ((key & LookupBy.Name) == LookupBy.Name && string.Compare(name, table.Name, true) == 0)
                    return table;
                else if ((key & LookupBy.DisplayName) == LookupBy.DisplayName && string.Compare(name, table.DisplayName, true) == 0)
                    return table;
            }

            return null;
        }
    }
}
