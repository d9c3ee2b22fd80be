/*
 * Keeps the known field types in a list serialized through the data contract, adding each id at
 * most once. Lookup finds a type by any key that FieldType.Equals accepts. ToList and OrderBy
 * expose and reorder the backing list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Nordalix.Database.Administration.Core.Utils;

namespace Nordalix.Database.Administration.Core.Meta
{
    /// <summary>
    /// FieldType is a collection of all field types in Lime.
    /// </summary>
    /// <remarks>
    /// The names and codes may be changed in new versions of Lime. 
    /// </remarks>
    [DataContract(IsReference = true)]
    public class FieldTypeCollection
    {
        [DataMember]
        internal List<FieldType> _items = new List<FieldType>();

        internal FieldTypeCollection()
        {
        }

        /// <summary>
        /// The number of items in the collection.
        /// </summary>
        public int Count
        {
            get
            {
                return this._items.Count;
            }
        }

        internal void Add(FieldType item)
        {
            // Null items and items whose Id is already present are ignored silently, so adding the
            // same type twice leaves Count unchanged.
            if (item != null && this.Lookup(item.Id) == null)
            {
                this._items.Add(item);
            }
        }

        /// <summary>
        /// Returns true if the collection contains an instance of FieldType with the specified
        /// key. Null for keys never exists.
        /// </summary>
        public bool Exists(object key)
        {
            return (this.Lookup(key) != null);
        }

        /// <summary>
        /// Returning the List enumerator lets foreach iterate the collection even though the class
        /// implements no enumerable interface.
        /// </summary>
        public List<FieldType>.Enumerator GetEnumerator()
        {
            return this._items.GetEnumerator();
        }

        /// <summary>
        /// Returns the FieldType instance that corresponds to the unique key. The key is either the FieldType id or
        /// name. If no match is found, null is returned.
        /// </summary>
        public FieldType Lookup(object key)
        {
            // A null key gives null, so Exists(null) is false. SingleOrDefault throws
            // InvalidOperationException if more than one item equals the key.
            if (key == null)
            {
                return null;
            }

            return this._items.SingleOrDefault(
                i => i.Equals(key));
        }

        /// <summary>
        /// Return all <see cref="FieldType"/> objects to a list.
        /// </summary>
        /// <example>
        /// <code>
        /// Database db;
        /// List&lt;Nordalix.Database.Administration.Core.Meta.FieldType&gt; fieldTypes;
        /// fieldTypes = db.Meta.FieldTypes.ToList();
        /// //Only include field types if they have values, since not all field types are backed up by field data.
        /// fieldTypes = fieldTypes.Where(x => x.ValueCount > 0).ToList();
        /// //Show the field types in the combobox with field type name
        /// comboBox.DisplayMember = "Name";
        /// //Store the field type id in the value item of the ComboBoxItem. It will be used later when
        /// //filtering.
        /// comboBox.ValueMember = "Id";
        /// //Sort Alphabetically.
        /// comboBox.Sorted = true;
        /// comboBox.DataSource = fieldTypes;
        /// </code>
        /// </example>
        public List<FieldType> ToList()
        {
            // Returns the backing list itself, not a copy, so changes to it change the collection.
            return _items;
        }

        /// <summary>
        /// Sort <see cref="FieldType"/> objects.
        /// </summary>
        /// <param name="keySelector"> The sort order</param>
        public void OrderBy(Func<FieldType, string> keySelector)
        {
            // Replaces the backing list with a new sorted list. A list obtained earlier from
            // ToList keeps the old order and does not see later additions.
            this._items = this._items.OrderBy(keySelector).ToList();
        }
    }
}
