/*
 * Builds a lookup of the stored procedures described by the "procedure" elements of the database
 * structure, keyed by lowercased name. Indexing by number follows the dictionary's enumeration
 * order. Indexing by name throws when the procedure is missing, while Lookup returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Nordalix.Database.Administration.Full
{
    public sealed class StoredProcedureCollection
    {
        private Dictionary<string, StoredProcedure> _items = new Dictionary<string, StoredProcedure>();

        internal StoredProcedureCollection(Database database)
        {
            if (database == null)
            {
                throw new ArgumentException("database must be specified.");
            }

            this.Database = database;

            StoredProcedure sp;

            foreach (var element in this.Database.DatabaseStructure.Elements("procedure"))
            {
                sp = new StoredProcedure(database, element);
                // Dictionary.Add throws ArgumentException when two names are equal after
                // lowercasing, so such duplicates stop construction.
                _items.Add(sp.Name.ToLower(), sp);
            }
        }

        public StoredProcedure this[int index]
        {
            get
            {
                if (index < 0 || index >= _items.Count)
                {
                    throw new IndexOutOfRangeException();
                }

                // The position follows the dictionary's enumeration order.
                return _items.Values.ElementAt(index);
            }
        }

        public StoredProcedure this[string name]
        {
            get
            {
                var sp = this.Lookup(name);

                if (sp == null)
                {
                    throw new ArgumentOutOfRangeException(
                        string.Format("The collection does not contain the stored procedure '{0}'.",
                                      name));
                }

                return sp;
            }
        }

        public int Count
        {
            get
            {
                return _items.Count;
            }
        }

        public Database Database { get; private set; }

        public XElement[] Xml
        {
            get
            {
                var returnValue = new List<XElement>();

                foreach (var sp in _items.Values)
                {
                    returnValue.Add(sp.Xml);
                }

                return returnValue.ToArray();
            }
        }

        #region Public methods

        public List<StoredProcedure>.Enumerator GetEnumerator()
        {
            // Enumerates a copied list of the values.
            return _items.Values.ToList().GetEnumerator();
        }

        public StoredProcedure Lookup(string name)
        {
            // Scans all values comparing names ignoring case, and returns null when none match.
            return _items.Values.ToList().FirstOrDefault(i => string.Compare(i.Name, name, true) == 0);
        }

        #endregion
    }
}
