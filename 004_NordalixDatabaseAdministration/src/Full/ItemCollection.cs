using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Nordalix.Database.Administration.Core;
using Nordalix.Database.Administration.Full.Interfaces;

namespace Nordalix.Database.Administration.Full
{
	/// <summary>
	/// Represents a generic collection of simple data items.
	/// </summary>
	/// <typeparam name="T">The type of item to store in the collection.</typeparam>
	public abstract class ItemCollection<T> : IBatchItemCollection
		where T : Item
	{
		/// <summary>
		/// The log
		/// </summary>
		protected static readonly log4net.ILog _log = log4net.LogManager.GetLogger(
			MethodBase.GetCurrentMethod().DeclaringType
			);

		private List<T> _deletedItems = new List<T>();
		private List<T> _items = new List<T>();

		/// <summary>
		/// Initializes a new instance of the ItemCollection class.
		/// </summary>
		/// <param name="database">The database that this collection is for.</param>
		internal ItemCollection(Database database)
		{
			if (database == null)
			{
				throw new ArgumentException("database must be specified.");
			}

			this.Database = database;
		}

		/// <summary>
		/// Gets the number of <see cref="T" /> objects in this ItemCollection.
		/// </summary>
		public int Count
		{
			get { return this._items.Count; }
		}

		/// <summary>
		/// Gets the database that this collection is for.
		/// </summary>
		public Database Database { get; private set; }

		/// <summary>
		/// Gets the deleted items.
		/// </summary>
		/// <value>The deleted items.</value>
		protected List<T> DeletedItems
		{
			get { return this._deletedItems; }
		}

		/// <summary>
		/// Gets the items.
		/// </summary>
		/// <value>The items.</value>
		protected List<T> Items
		{
			get { return this._items; }
		}

		#region IBatchItemCollection Members

		/// <summary>
		/// Collects the batch items.
		/// </summary>
		/// <param name="batch">The batch.</param>
		public void CollectBatchItems(Batch batch)
		{
			// Collect new or modified items.
			foreach (T item in this.Items)
			{
				item.CollectBatchItems(batch);
			}

			// Collect deleted items.
			foreach (T item in this.DeletedItems)
			{
				item.CollectBatchItems(batch);
			}
		}

		#endregion

		/// <summary>
		/// Deletes the item specified by the provided <paramref name="key" />.
		/// </summary>
		/// <param name="key">The key to use for the lookup.</param>
		/// <seealso cref="Lookup" />
		public virtual void Delete(object key)
		{
			T item = this.Lookup(key);

			if (item != null)
			{
				if (item.State != ItemState.Deleted)
				{
					item.Delete();
				}

				if (item.Id > 0 && (!this._deletedItems.Contains(item)))
				{
					this._deletedItems.Add(item);
				}

				this._items.Remove(item);
			}
		}

		/// <summary>
		/// Gets the enumerator.
		/// </summary>
		/// <returns>An enumerator.</returns>
		public List<T>.Enumerator GetEnumerator()
		{
			return this.Items.GetEnumerator();
		}

		/// <summary>
		/// Inserts the specified <paramref name="item"/> into this ItemCollection if the
		/// item has not already been inserted.
		/// </summary>
		/// <param name="item">The item to insert.</param>
		internal void Insert(T item)
		{
			if (item == null || this.Lookup(item) != null)
			{
				return;
			}

			this.Items.Add(item);
		}

		/// <summary>
		/// Looks up the item specified by the provided <paramref name="key" />.
		/// </summary>
		/// <param name="key">The key to use for the lookup.</param>
		/// <returns>
		/// Returns <see cref="T" /> if an item with the specified key is found; 
		/// otherwise <see langword="null" />.
		/// </returns>
		/// <seealso cref="Lookup(int)"/>
		public T Lookup(object key)
		{
			T result = null;

			if (key != null)
			{
				if (key is T)
				{
					T obj = key as T;
					result = this.Lookup(obj.Id);
				}
				else
				{
					int id = 0;

					if (int.TryParse(key.ToString(), out id))
					{
						result = this.Lookup(id);
					}

					if (result == null)
					{
						result = this.Lookup(key.ToString());
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Looks up the item specified by the provided <paramref name="key" />.
		/// </summary>
		/// <param name="key">The key to use for the lookup.</param>
		/// <returns>
		/// Returns <see cref="T" /> if an item with the specified key is found; 
		/// otherwise <see langword="null" />.
		/// </returns>
		public T Lookup(int key)
		{
			return this._items.SingleOrDefault(i => i.Id == key);
		}

		/// <summary>
		/// Looks up the item specified by the provided <paramref name="key" />.
		/// </summary>
		/// <param name="key">The key to use for the lookup.</param>
		/// <returns>
		/// Returns <see cref="T" /> if an item with the specified key is found; 
		/// otherwise <see langword="null" />.
		/// </returns>
		public virtual T Lookup(string key)
		{
			return null;
		}

		/// <summary>
		/// Refreshes the items in this collection.
		/// </summary>
		public abstract void Refresh();
	}
}
