/*
 * Keeps a serializable list of file types. An item is added only when no element already equals
 * its id, and lookups scan the list for the element equal to a key, so all matching rests on
 * FileType.Equals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Nordalix.Database.Administration.Core.Meta
{
	/// <summary>
	/// Represents a collection of <see cref="FileType"/> items.
	/// </summary>
	[DataContract(IsReference = true)]
	public class FileTypeCollection
	{
		internal FileTypeCollection()
		{
		}

		/// <summary>
		/// Gets the number of items in the collection.
		/// </summary>
		public int Count
		{
			get { return this._items.Count; }
		}

		/// <summary>
		/// Serialized as-is, and Count and enumeration read this list directly.
		/// </summary>
		[DataMember]
		internal List<FileType> _items = new List<FileType>();

		/// <summary>
		/// Add an item to the collection.
		/// </summary>
		internal void Add(FileType item)
		{
			// Null items and items whose id is already present are dropped without an error.
			if (item != null && Lookup(item.Id) == null)
				_items.Add(item);
		}

		/// <summary>
		/// Gets a value indicating whether an item exists in the collection.
		/// </summary>
		public bool Exists(object key)
		{
			return (Lookup(key) != null);
		}

		/// <summary>
		/// Retrieves an enumerator for the collection.
		/// </summary>
		public List<FileType>.Enumerator GetEnumerator()
		{
			return this._items.GetEnumerator();
		}

		/// <summary>
		/// Retrieves a specified item from the collection.
		/// </summary>
		/// <param name="key">Value indicating the item to retrieve.</param>
		/// <returns>The item if found, otherwise <c>null</c>.</returns>
		public FileType Lookup(object key)
		{
			if (key == null)
				return null;

			// SingleOrDefault throws InvalidOperationException if two elements equal the key;
			// Add's duplicate check keeps that from happening through this class.
			return _items.SingleOrDefault(i => i.Equals(key));
		}
	}
}
