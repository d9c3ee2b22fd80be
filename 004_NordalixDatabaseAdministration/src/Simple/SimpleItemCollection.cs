using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Nordalix.Database.Administration.Core;

namespace Nordalix.Database.Administration.Simple
{
    /// <summary>
    /// A collection of SimpleItems.
    /// </summary>
    /// <typeparam name="T">The type of SimpleItem that the collection is based on.</typeparam>
    [DataContract]
    public class SimpleItemCollection<T> where T : SimpleItem
    {
        [DataMember]
        internal List<T> _items = new List<T>();

        /// <summary>
        /// Initializes a new instance of the SimpleItemCollection class.
        /// </summary>
        public SimpleItemCollection() { }

        /// <summary>
        /// Initializes a new instance of the SimpleItemCollection class.
        /// </summary>
        /// <param name="range"></param>
        internal SimpleItemCollection(T[] range)
        {
            if (range != null && range.Length > 0)
            {
                _items.AddRange(range);
            }
        }

        /// <summary>
        /// Gets the current number of items in the collection.
        /// </summary>
        public int Count
        {
            get
            {
                return Items.Count;
            }
        }

        /// <summary>
        /// Gets the tem at the specified position.
        /// </summary>
        /// <param name="index">The position of the item to get.</param>
        /// <returns></returns>
        public T this[int index]
        {
            get
            {
                if (index < 0 || index >= Items.Count) { throw new IndexOutOfRangeException(); }
                return Items.ElementAt(index);
            }
        }

        /// <summary>
        /// Looks up an item by its id.
        /// </summary>
        /// <param name="key">The id of the item to lookup.</param>
        /// <returns></returns>
        public T Lookup(int key)
        {
            return _items.FirstOrDefault(delegate(T i)
            {
                return i.Id == key;
            });
        }

        internal List<T> Items
        {
            get
            {
                return _items;
            }
        }

        /// <summary>
        /// Adds an item to the collection.
        /// </summary>
        /// <param name="item">The item to add.</param>
        /// <returns>The item that has been added.</returns>
        public virtual T Add(T item)
        {
            if (item == null) { throw new ArgumentException("item must be specified"); }
            // do not add duplicates that are of the same type
            if (!_items.Any(i => i.Id == item.Id && i.GetType() == item.GetType()))
                _items.Add(item);
            return item;
        }

        /// <summary>
        /// Adds a range of items to the collection.
        /// </summary>
        /// <param name="range">The range of items to add.</param>
        internal virtual void Add(T[] range)
        {
            if (range != null && range.Length > 0)
            {
                _items.AddRange(range);
            }
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>An IEnumerator object that can be used to iterate through the collection.</returns>
        public List<T>.Enumerator GetEnumerator()
        {
            return _items.ToList().GetEnumerator();
        }

        /// <summary>
        /// Removes an item from the collection.
        /// </summary>
        /// <param name="key">The key of the item that is to be removed.</param>
        public virtual void Remove(int key)
        {
            T item = this.Lookup(key);
            if (item != null)
            {
                _items.Remove(item);
            }
        }

        /// <summary>
        /// Creates an instance of List{T}.
        /// </summary>
        /// <returns>An instance of List{T}.</returns>
        /// <remarks>This method is needed for converting back to ToList etc in linq after a operation SimpleItemCollection resulted in such as Where.</remarks>
        public List<T> ToList()
        {
            return _items.ToList();
        }
    }
}
