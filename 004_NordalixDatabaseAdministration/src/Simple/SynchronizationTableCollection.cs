namespace Nordalix.Database.Administration.Simple
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Xml.Linq;

    /// <summary>
    /// Represents the synchronization table collection
    /// </summary>
    [DataContract(IsReference = true)]
    public class SynchronizationTableCollection
    {
        [DataMember]
        internal List<SynchronizationTable> _tables = new List<SynchronizationTable>();

        /// <summary>
        /// Initializes a new instance of the <see cref="SynchronizationTableCollection"/> class.
        /// </summary>
        internal SynchronizationTableCollection()
        {
        }

        /// <summary>
        /// Gets the connection className at the given index
        /// </summary>
        /// <param name="index">The index</param>
        public SynchronizationTable this[int index]
        {
            get
            {
                if (index < 0 || index >= _tables.Count)
                {
                    throw new IndexOutOfRangeException();
                }

                return _tables.ElementAt(index);
            }
        }

        /// <summary>
        /// Gets the number of connections registered
        /// </summary>
        public int Count
        {
            get { return _tables.Count; }
        }

        /// <summary>
        /// Gets a value indicating whether any of the connections are dirty.
        /// </summary>
        /// <value>
        /// <c>true</c> if the state has changed; otherwise, <c>false</c>.
        /// </value>
        internal bool IsDirty
        {
            get
            {
                return _tables.Any(t => t.IsDirty);
            }

            set
            {
                if (!value)
                {
                    _tables.ForEach((t) => t.IsDirty = false);
                }
            }
        }

        /// <summary>
        /// Gets an array of all connections that links tables in the hierarchies
        /// </summary>
        public SynchronizationTable[] HierarchyTables
        {
            get
            {
                return _tables.Where(t => !t.IsStandAlone).ToArray();
            }
        }

        /// <summary>
        /// Gets all connections that are stand alone tables
        /// </summary>
        public SynchronizationTable[] StandAloneTables
        {
            get
            {
                return _tables.Where(t => t.IsStandAlone).ToArray();
            }
        }

        /// <summary>
        /// Gets all connections as xml
        /// </summary>
        /// <value>The xml.</value>
        public XElement[] Xml
        {
            get
            {
                var elements = new List<XElement>();

                _tables.ForEach((t) => elements.Add(t.Xml));

                return elements.ToArray();
            }
        }

        /// <summary>
        /// Gets the enumerator for the list of tables in the connection.
        /// </summary>
        /// <returns>Enumerator of tables.</returns>
        public List<SynchronizationTable>.Enumerator GetEnumerator()
        {
            return this._tables.GetEnumerator();
        }

        /// <summary>
        /// Inserts the specified connection to the collection.
        /// </summary>
        /// <param name="table">The connection.</param>
        internal void Insert(SynchronizationTable table)
        {
            if (table != null)
            {
                if (!_tables.Contains(table))
                {
                    _tables.Add(table);
                }
            }
        }

        /// <summary>
        /// Looks up a <see cref="SynchronizationTable"/> based on the specified key.
        /// </summary>
        /// <param name="key">A SynchronizationTable, string or numeric value or the table. If numeric, meta data id, the display name or the class name.</param>
        /// <returns>The SynchronizationTable, null if not available</returns>
        public SynchronizationTable Lookup(object key)
        {
            if (key != null)
            {
                if (key is SynchronizationTable)
                {
                    return this.Lookup((key as SynchronizationTable).Id);
                }
                
                int k = 0;
                if (Int32.TryParse(key.ToString(), out k))
                {
                    return this.Lookup(k);
                }
                
                return this.Lookup(key.ToString());
            }
            return null;
        }

        /// <summary>
        /// Looks up a SynchronizationTable based on the exact id match.
        /// </summary>
        /// <param name="key">The table id.</param>
        /// <returns>Matching table if available, null if not found.</returns>
        public SynchronizationTable Lookup(int key)
        {
            return _tables.SingleOrDefault(t => t.Id == key);
        }

        /// <summary>
        /// Looks up a SynchronizationTable based on the exact (case insentive) name or display name match.
        /// </summary>
        /// <param name="key">The table name or display name.</param>
        /// <returns>Matching table if available, null if not found.</returns>
        public SynchronizationTable Lookup(string key)
        {
            return _tables.SingleOrDefault(t => String.Compare(t.Name, key, StringComparison.CurrentCultureIgnoreCase) == 0 || String.Compare(t.DisplayName, key, StringComparison.CurrentCultureIgnoreCase) == 0);
        }

        /// <summary>
        /// Looks up a SynchronizationTable based on the exact id or name match.
        /// </summary>
        /// <param name="key">The id or name.</param>
        /// <returns>Matching table if available, null if not found.</returns>
        public SynchronizationTable LookupByLabel(object key)
        {
            if (key == null)
            {
                return null;
            }

            if (key is int)
            {
                return _tables.FirstOrDefault(t => t.LabelValue == (int)key);
            }
            else
            {
                return _tables.FirstOrDefault(t => String.Compare(t.LabelName, key.ToString(), StringComparison.CurrentCultureIgnoreCase) == 0);
            }
        }

        /// <summary>
        /// Converts the collection of SynchronizationTable to an array.
        /// </summary>
        /// <returns>Array of SynchronizationTable</returns>
        public SynchronizationTable[] ToArray()
        {
            return _tables.ToArray();
        }
    }
}
