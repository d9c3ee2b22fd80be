using System;
using System.Collections.Generic;
using System.Linq;

using Nordalix.Database.Administration.Core;
using Nordalix.Database.Administration.Core.Templates;
using Nordalix.Database.Administration.Full.Interfaces;

namespace Nordalix.Database.Administration.Full
{
	/// <summary>
	/// Provides a collection of items (usually database objects) that have attributes.
	/// </summary>
	/// <typeparam name="T">The type of items in the collection.</typeparam>
	public abstract class AttributedItemCollection<T> : IBatchItemCollection where T : AttributedItem
	{
		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="AttributedItemCollection&lt;T&gt;"/> class.
		/// </summary>
		/// <param name="database">The database that this collection belongs to. You cannot specify value <c>null</c>.</param>
		protected AttributedItemCollection(Database database)
		{
			if (database == null)
			{
				throw new ArgumentException("database must be specified.");
			}

			this.Database = database;
		}

		#endregion

		#region Fields

		/// <summary>
		/// Used internally for logging various information during execution.
		/// </summary>
		protected static readonly log4net.ILog _log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		private List<T> _deletedItems = new List<T>();

		private List<T> _items = new List<T>();

		protected object _itemsLock = new object();

		#endregion

		#region Properties

		/// <summary>
		/// Gets the item at the specified index.
		/// </summary>
		/// <exception cref="IndexOutOfRangeException">Index is out of prescribed range.</exception>
		public T this[int index]
		{
			get
			{
				if ((index < 0) || (index >= this.Items.Count))
				{
					throw new IndexOutOfRangeException();
				}
				else
				{
					return this.Items.ElementAt(index);
				}
			}
		}

		/// <summary>
		/// Gets the number of items in the collection.
		/// </summary>
		public int Count
		{
			get
			{
				return this.Items.Count;
			}
		}

		/// <summary>
		/// Gets the database that this collection belongs to.
		/// </summary>
		public Database Database { get; private set; }

		/// <summary>
		/// Gets an array of items that has ItemState.Deleted.
		/// </summary>
		protected List<T> DeletedItems
		{
			get
			{
				return _deletedItems;
			}
		}

		/// <summary>
		/// Gets a list of items.
		/// </summary>
		protected List<T> Items
		{
			get
			{
				lock (_itemsLock)
				{
					return _items;
				}
			}
		}

		/// <summary>
		/// Gets the item collection as an array of XML elements.
		/// This method contains no error caching.
		/// </summary>
		public virtual System.Xml.Linq.XElement[] Xml
		{
			get
			{
				var list = new List<System.Xml.Linq.XElement>();
				foreach (AttributedItem i in this.Items)
				{
					list.Add(i.Xml);
				}

				return list.ToArray();
			}
		}

		#endregion

		#region Method: CollectBatchItems

		/// <summary>
		/// Collects this instance to the specified batch.
		/// </summary>
		/// <param name="batch">The batch to collect to.</param>
		public virtual void CollectBatchItems(Batch batch)
		{
			foreach (AttributedItem i in this.Items)
			{
				i.CollectBatchItems(batch);
			}

			foreach (AttributedItem i in this.DeletedItems)
			{
				i.CollectBatchItems(batch);
			}
		}

		#endregion

		#region Method: Delete

		/// <summary>
		/// Deletes a specified item.
		/// </summary>
		/// <param name="key">The ID, name, title or instance of the item to be deleted.</param>
		public void Delete(object key)
		{
			var item = this.Lookup(key);

			if (item != null)
			{
				if (((SimpleItem)item).State != ItemState.Deleted)
				{
					item.Delete();
				}

				_items.Remove(item);

				if (((SimpleItem)item).Id > 0 && !_deletedItems.Contains(item))
				{
					_deletedItems.Add(item);
				}

				_log.InfoFormat("Deleted item. [type={0}, id={1}]", item.Owner, ((SimpleItem)item).Id);
			}
		}

		#endregion

		#region Method: GetEnumerator

		/// <summary>
		/// Gets an enumerator that iterates through the collection.
		/// </summary>
		/// <returns>An <c>enumerator</c> that can be used to iterate through the collection.</returns>
		public List<T>.Enumerator GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		#endregion

		#region Method: HasItemState

		/// <summary>
		/// Determines if any of the items have the specified state.
		/// </summary>
		/// <param name="state">The state to filter.</param>
		/// <returns>If any items were found, then <c>true</c> is returned; otherwise <c>false</c>.</returns>
		public bool HasItemState(ItemState state)
		{
			if (state == ItemState.Deleted)
			{
				return (_deletedItems.Count > 0);
			}
			else
			{
				return _items.Any(i => i.State == state);
			}
		}

		#endregion

		#region Method: Insert

		/// <summary>
		/// Inserts the item, if it doesn't already exist.
		/// </summary>
		/// <param name="item">The item to insert.</param>
		internal void Insert(T item)
		{
			if (item != null && this.Lookup(item.Id) == null)
			{
				this.Items.Add(item);
			}
		}

		#endregion

		#region Method: Lookup

		/// <summary>
		/// Looks up an item.
		/// </summary>
		/// <param name="template">The template.</param>
		/// <returns>The found item, or <c>null</c>.</returns>
		public virtual T Lookup(Template template)
		{
			if (template == null)
			{
				return null;
			}

			// It's an instance that isn't attached to any collection yet.
			if (!template.IsAttached)
			{
				return null;
			}

			var instance = _items
				.FirstOrDefault(i => i.Template != null && i.Template.Equals(template));

			return instance;
		}

		/// <summary>
		/// Looks up an item.
		/// </summary>
		/// <param name="key">The ID, name, title or instance to look for.</param>
		/// <returns>The found item, or <c>null</c>.</returns>
		public virtual T Lookup(object key)
		{
			T instance = null;

			if ((key != null) && (this.Items.Count > 0))
			{
				if (key is AttributedItemBase)
				{
					instance = this._items.SingleOrDefault(i => i.Equals(key));
				}
				else
				{
					int id = 0;
					if (int.TryParse(key.ToString(), out id))
					{
						instance = this.Lookup(id);
					}

					if (instance == null)
					{
						instance = this.Lookup(key.ToString());
					}
				}
			}

			return instance;
		}

		/// <summary>
		/// Looks up an item. Looks up an item 
		/// </summary>
		/// <param name="key">The ID of item to look for.</param>
		/// <returns>The found item, or <c>null</c>.</returns>
		public T Lookup(int key)
		{
			return _items.SingleOrDefault(i => i.Id == key);
		}

		/// <summary>
		/// Looks up an item.
		/// </summary>
		/// <param name="key">The ID, name or title string.</param>
		/// <returns>The found item, or <c>null</c>.</returns>
		public virtual T Lookup(string key)
		{
			int id = 0;
			if (!string.IsNullOrWhiteSpace(key)
				 && int.TryParse(key, out id))
			{
				return this.Lookup(id);
			}

			return null;
		}

		/// <summary>
		/// Looks up an item, that's included in the collection of removed items.
		/// </summary>
		/// <param name="key">The ID value to look for.</param>
		/// <returns>The found item, or <c>null</c>.</returns>
		internal virtual T LookupDeleted(int key)
		{
			return _deletedItems.SingleOrDefault(i => i.Id == key);
		}

		#endregion

		#region Method: ProvideItemFromElement

		/// <summary>
		/// Creates an item from its XML definition.
		/// </summary>
		/// <param name="element">The XML element.</param>
		/// <returns>An item instance.</returns>
		protected abstract T ProvideItemFromElement(System.Xml.Linq.XElement element);

		#endregion

		#region Method: Refresh

		/// <summary>
		/// Refreshes the collection from XML.
		/// </summary>
		/// <param name="elements">The XML elements that describe the items.</param>
		protected void Refresh(IEnumerable<System.Xml.Linq.XElement> elements)
		{
			_deletedItems.Clear();
			var items = new List<T>();

			foreach (System.Xml.Linq.XElement element in elements)
			{
				T item = this.ProvideItemFromElement(element);
				if (item != null)
				{
					items.Add(item);
				}
			}

			this.Items.Clear();
			foreach (var item in items)
			{
				this.Items.Add(item);
			}
		}

		/// <summary>
		/// Refreshes the collection from XML.
		/// </summary>
		public abstract void Refresh();

		#endregion

		#region Method: ToArray

		/// <summary>
		/// Copies the items of the collection to a new array.
		/// </summary>
		/// <returns>An array.</returns>
		public T[] ToArray()
		{
			return this.Items.ToArray();
		}

		#endregion
	}
}
