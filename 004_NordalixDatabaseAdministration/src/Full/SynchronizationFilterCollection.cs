using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Nordalix.Database.Administration.Core;
using Nordalix.Database.Administration.Core.Utils;

using SimpleType = Nordalix.Database.Administration.Simple;

namespace Nordalix.Database.Administration.Full
{
	/// <summary>
	/// Represents a collection for storing synchronization filters.
	/// </summary>
	public class SynchronizationFilterCollection : ItemCollection<SynchronizationFilter>
	{
		internal SynchronizationFilterCollection(Database database)
			: base(database)
		{
			this.GetElementListFromDatabase()
				.ForEach(e => this.Items.Add(new SynchronizationFilter(this.Database, this, e)));
		}

		internal SynchronizationFilter Add(SimpleType.SynchronizationFilter sourceFilter)
		{
			if (sourceFilter == null)
			{
				throw new ArgumentRequiredException("sourceFilter");
			}

			// If there already is a synchronization filter with the provided
			// id then we merge that one.
			SynchronizationFilter filter = this.Lookup(sourceFilter.Id);

			if (filter == null)
			{
				filter = new SynchronizationFilter(this.Database, this, sourceFilter.Id);
			}

			filter.Merge(sourceFilter);

			if (this.Items.Any(f => f.Id == sourceFilter.Id) == false)
			{
				this.Items.Add(filter);
			}

			return filter;
		}

		/// <summary>
		/// Adds a new SynchronizationFilter with the specified name to this SynchronizationFilterCollection
		/// </summary>
		/// <param name="name">The name of the SynchronizationFilter to add.</param>
		public SynchronizationFilter Add(string name)
		{
			var filter =
				new SynchronizationFilter(this.Database, this);

			filter.Name = name;
			this.Items.Add(filter);
			_log.DebugFormat(
				"Added a new synchronization filter. [name={0}]",
				filter.Name);

			return filter;
		}

		/// <summary>
		/// Looks up a <see cref="SynchronizationFilter" /> based on the filter name.
		/// </summary>
		/// <param name="key">Name of the filter to look for.</param>
		/// <returns><see cref="SynchronizationFilter" /> if found; otherwise <see langword="null" />.</returns>
		/// <seealso cref="Lookup(int)" />
		public override SynchronizationFilter Lookup(string key)
		{
			return this.Items.SingleOrDefault(sf => String.Compare(sf.Name, key, true) == 0);
		}

		private List<XElement> GetElementListFromDatabase()
		{
			List<XElement> result = new List<XElement>();

			try
			{
				var procedure = new StoredProcedure(this.Database, "lsp_syncgetfilters");
				var procResult = procedure.Execute();

				if (procResult.Data != null &&
					procResult.Data.Element("syncfilternames") != null)
				{
					result.AddRange(procResult.Data.Element("syncfilternames").Elements("syncfiltername"));
				}
			}
			catch (Exception exception)
			{
				_log.Error("Failed to get synchronization filters.", exception);

				throw;
			}

			return result;
		}

		/// <summary>
		/// Refreshes the items in this collection.
		/// </summary>
		public override void Refresh()
		{
			this.DeletedItems.Clear();
			var items = new List<SynchronizationFilter>();
			foreach (XElement element in this.GetElementListFromDatabase())
			{
				var id = element.GetAttributeValueInt("idsyncfilter", 0);
				SynchronizationFilter filter = this.Lookup(id);

				if (filter != null)
				{
					filter.Refresh(element);
				}
				else
				{
					filter = new SynchronizationFilter(this.Database, this, element);
				}

				if (filter != null)
				{
					items.Add(filter);
				}
			}

			this.Items.Clear();
			items.ForEach(i => this.Items.Add(i));
		}
	}
}
