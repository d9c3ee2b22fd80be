/*
 * Keeps a list of simple items in which an item equal to one being added replaces it, and lets
 * callers pull out items by type and by change state. Type filters go through IsSameType, which
 * matches the given type and any type derived from it, so asking for a base type returns every
 * subtype too. The Get...Items methods either just return the matches or also detach them, after
 * which the container no longer holds them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Nordalix.Database.Administration.Simple
{
	public class SimpleItemContainer
	{
		public bool IsEmpty
		{
			get { return _items.Count == 0; }
		}

		public void AddItem(Administration.Core.SimpleItem item)
		{
			if (item != null)
			{
				// Any items equal to the new one are removed before it is appended, so only the
				// newest survives and it moves to the end of the list; a null item is ignored.
				var duplicates = from i in _items
						 where i.Equals(item)
						 select i;
				if (duplicates.Count() > 0)
				{
					duplicates.ToList().ForEach((i) => _items.Remove(i));
				}
				_items.Add(item);
			}
		}

		public void AddItems(SimpleItemCollection<Administration.Core.SimpleItem> items)
		{
			if (items == null)
				return;

			items.ToList().ForEach((i) => this.AddItem(i));
		}

		public void AddItems(List<Administration.Core.SimpleItem> items)
		{
			if (items == null)
				return;

			items.ForEach((i) => this.AddItem(i));
		}

		public void AddItems(Administration.Core.SimpleItem[] items)
		{
			if (items == null)
				return;

			items.ToList().ForEach((i) => this.AddItem(i));
		}

		internal List<Administration.Core.SimpleItem> DetachItems(Type type)
		{
			List<Administration.Core.SimpleItem> detachedItems = _items.Where((i) => this.IsSameType(i.GetType(), type)).ToList();
			detachedItems.ForEach((d) => _items.Remove(d));
			return detachedItems;
		}

		/// <summary>
		/// Walks up the BaseType chain of type: for a class C derived from B derived from A, this
		/// gives true for referenceType A, B or C, and false for an interface, since interfaces
		/// never appear in that chain.
		/// </summary>
		internal bool IsSameType(Type type, Type referenceType)
		{
			if (type == referenceType)
				return true;

			if (type.BaseType != null)
			{
				return this.IsSameType(type.BaseType, referenceType);
			}
			return false;
		}

		public List<Administration.Core.SimpleItem>.Enumerator GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		public List<Administration.Core.SimpleItem> GetDeletedItems(Type type, bool detach)
		{
			List<Administration.Core.SimpleItem> deletedItems = _items.Where((i) => this.IsSameType(i.GetType(), type) && i.State == Core.ItemState.Deleted).ToList();
			if (detach)
				deletedItems.ForEach((i) => _items.Remove(i));
			return deletedItems;
		}

		/// <summary>
		/// Returns the first item with this Id whose Owner matches case-insensitively under the
		/// current culture, or null when none does.
		/// </summary>
		public Administration.Core.SimpleItem GetItem(string owner, Int32 id)
		{
			return _items.FirstOrDefault(
				(i) => i.Id == id && string.Compare(i.Owner, owner, StringComparison.CurrentCultureIgnoreCase) == 0);
		}

		public List<Administration.Core.SimpleItem> GetNewOrModifiedItems(Type type, bool detach)
		{
			List<Administration.Core.SimpleItem> newOrModifiedItems = _items.Where(
				(i) => IsSameType(i.GetType(), type)
						 && (i.State == Core.ItemState.New || i.State == Core.ItemState.Modified)).ToList();
			if (detach)
				newOrModifiedItems.ForEach((i) => _items.Remove(i));
			return newOrModifiedItems;
		}

		public void RemoveItem(Administration.Core.SimpleItem item)
		{
			if (item != null && _items.Contains(item))
			{
				_items.Remove(item);
			}
		}

		public void RemoveItems(SimpleItemCollection<Administration.Core.SimpleItem> items)
		{
			if (items != null)
			{
				foreach (var item in items)
				{
					this.RemoveItem(item);
				}
			}
		}

		public Administration.Core.SimpleItem[] ToArray()
		{
			return _items.ToArray();
		}

		public List<Administration.Core.SimpleItem> ToList()
		{
			return _items.ToList();
		}

		public System.Collections.Generic.List<Administration.Core.SimpleItem> _items = new List<Core.SimpleItem>();
	}

}
