/*
 * Stores serializable items in a dictionary keyed by their integer Id. Add keeps the first item
 * stored for an id; Lookup takes an item, an id, or any object whose text parses as an integer.
 * Remove resolves its key through Lookup, so it accepts the same kinds of key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Nordalix.Database.Administration.Simple
{
	/// <summary>
	/// Represents a collection of <see cref="Item"/>.
	/// </summary>
	[DataContract]
	public class ItemCollection<T> where T : Item
	{
		/// <summary>
		/// The key is taken from Id when the item is added, so an item whose Id later changes stays
		/// under its old key.
		/// </summary>
		[DataMember]
		private Dictionary<int, T> _items = new Dictionary<int, T>();

		/// <summary>
		/// Gets the number of items in this collection.
		/// </summary>
		public int Count
		{
			get { return _items.Count; }
		}

		/// <summary>
		/// Gets the underlaying dictionary holding the items.
		/// </summary>
		/// <value>A dictionary where key is item id and value is item</value>
		protected Dictionary<int, T> Items
		{
			get { return _items; }
		}

		//========================================================================================
		#region Methods
		/// <summary>
		/// Adds an item to this collection.
		/// </summary>
		/// <param name="item">The item to add.</param>
		/// <returns>The added item, or the existing item if the item is already in the collection.</returns>
		/// <exception cref="System.ArgumentException">Thrown if the provided item is not a valid instance.</exception>
		public T Add(T item)
		{
			if (item == null)
				throw new ArgumentException("item must be specified");
			// An id that is already present leaves the stored entry untouched.
			if (!_items.ContainsKey(item.Id))
				_items.Add(item.Id, item);
			return _items[item.Id];
		}

		/// <summary>
		/// Removes all items from the collection.
		/// </summary>
		public void Clear()
		{
			_items.Clear();
		}

		/// <summary>
		/// Retrieves an enumerator for this collection.
		/// </summary>
		/// <returns>An enumerator</returns>
		public List<T>.Enumerator GetEnumerator()
		{
			// Enumerates a copied list of the values, so the collection can change during
			// iteration without breaking the loop.
			return _items.Values.ToList<T>().GetEnumerator();
		}

		/// <summary>
		/// Retrieves the item matching the provided key.
		/// </summary>
		/// <param name="key">A key, which can be instance of <see cref="Item"/> or the string representation for an id.</param>
		/// <returns>An instance of <see cref="Item"/> if found, otherwise <c>null</c>.</returns>
		public T Lookup(object key)
		{
			if (key != null)
			{
				// An item matches by its Id, not by reference, so another instance with the same
				// id finds the stored one. Any other key is turned into text and parsed: 7 and "7"
				// both find id 7, and text that does not parse gives null.
				if (key is T)
				{
					T item = key as T;
					return this.Lookup(item.Id);
				}
				else
				{
					int id = 0;
					if (int.TryParse(key.ToString(), out id))
						return this.Lookup(id);
				}
			}
			return default(T);
		}

		/// <summary>
		/// Retrieves the item matching the provided id.
		/// </summary>
		/// <param name="key">The item id.</param>
		/// <returns>An instance of <see cref="Item"/> if found, otherwise <c>null</c>.</returns>
		public T Lookup(int key)
		{
			T item;
			// When the id is missing, TryGetValue leaves item at its default, null.
			_items.TryGetValue(key, out item);
			return item;
		}

		/// <summary>
		/// Removes item with specified id from the collection.
		/// </summary>
		/// <param name="key">The items current id.</param>
		public virtual void Remove(object key)
		{
			// The key is resolved with Lookup, and removal uses the key the found item is stored
			// under; an unknown key does nothing.
			T item = this.Lookup(key);
			if (item != null)
				_items.Remove(_items.First(p => ReferenceEquals(p.Value, item)).Key);
		}
		#endregion
	}
}
