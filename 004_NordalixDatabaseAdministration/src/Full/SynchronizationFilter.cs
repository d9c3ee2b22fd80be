namespace Nordalix.Database.Administration.Full
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Xml.Linq;
	using Nordalix.Database.Administration.Core;
	using Nordalix.Database.Administration.Core.Utils;
	using Nordalix.Database.Administration.Full.Extensions;
	using ParameterDirection = Nordalix.Database.Ldc.ParameterDirection;


	/// <summary>
	/// Represents a synchronization filter.
	/// </summary>
	public class SynchronizationFilter : Item, ISynchronizationFilter
	{
		private Dictionary<int, XElement> _conditions;

		#region Private fields

		private Simple.SynchronizationFilter _filter;

		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="SynchronizationFilter"/> class.
		/// </summary>
		/// <param name="database">The parent database.</param>
		/// <param name="filters">The parent synchronization filter collection.</param>
		internal SynchronizationFilter(
			Database database,
			SynchronizationFilterCollection filters)
			: base(database, filters)
		{
			if (filters == null)
			{
				throw new ArgumentRequiredException("filters");
			}

			_filter = new Simple.SynchronizationFilter();

			#region New item

			this._filter.Id = IdProvider.GetNextId();
			this.SynchronizationFilters = filters;
			this.State = ItemState.New;

			#endregion

			this.IsDeleted = false;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SynchronizationFilter"/> class.
		/// </summary>
		/// <param name="database">The parent database.</param>
		/// <param name="filters">The parent synchronization filter collection.</param>
		/// <param name="idnew">The new id to assign to the item.</param>
		internal SynchronizationFilter(
			Database database,
			SynchronizationFilterCollection filters,
			int idnew)
			: base(database, filters)
		{
			if (filters == null)
			{
				throw new ArgumentRequiredException("filters");
			}

			_filter = new Simple.SynchronizationFilter();

			#region New item
			this._filter.Id = idnew;
			this.SynchronizationFilters = filters;
			this.State = ItemState.New;
			#endregion

			this.IsDeleted = false;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SynchronizationFilter"/> class.
		/// </summary>
		/// <param name="database">The parent database.</param>
		/// <param name="filters">The parent synchronization filter collection.</param>
		/// <param name="element">The synchronization filter XML element.</param>
		internal SynchronizationFilter(
			Database database,
			SynchronizationFilterCollection filters,
			XElement element)
			: base(database, filters)
		{
			if (filters == null)
			{
				throw new ArgumentRequiredException("filters");
			}

			if (element == null)
			{
				throw new ArgumentRequiredException("element");
			}

			_filter = new Simple.SynchronizationFilter();

			#region Existing item

			_filter.Id = element.GetAttributeValueInt("idsyncfilter");
			_filter.Name = element.Value;
			this.SynchronizationFilters = filters;
			this.State = ItemState.Undefined;

			#endregion
			this.IsDeleted = false;
		}

		/// <summary>
		/// Gets or sets the synchronization filter conditions.
		/// </summary>
		/// <value>The synchronization filter conditions.</value>
		/// <remarks>
		/// The set property only exists for reason of completeness,
		/// this getter will fetch the conditions from the database
		/// if required, and should therefore be used instead.
		/// </remarks>
		internal Dictionary<int, XElement> Conditions
		{
			get
			{
				if (_conditions == null)
				{
					XElement conditions = null;
					if (this.Id > 0)
					{
						var storedProcedure = this.Database.StoredProcedures["lsp_syncgetfilter"];
						storedProcedure.Parameters["@@idsyncfilter"].Value = this.Id;
						conditions = storedProcedure.Execute(false).Data;
					}

					this.LoadConditions(conditions);
				}

				return _conditions;
			}

			set
			{
				this._conditions = value;
			}
		}

		/// <summary>
		/// Gets the inner filter object.
		/// </summary>
		/// <value>The filter.</value>
		private Simple.SynchronizationFilter Filter
		{
			get
			{
				if (_filter.Tables == null)
				{
					_filter.Initialize(this.Database);
				}
				return _filter;
			}
		}

		/// <summary>
		/// Gets the synchronization filter id.
		/// </summary>
		/// <value>The id.</value>
		public override int Id
		{
			get
			{
				return this._filter.Id;
			}

			internal set
			{
				this._filter.Id = value;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this filter is set to auto correct.
		/// </summary>
		public bool IsAutoCorrected
		{
			get { return this.Filter.IsAutoCorrected; }
		}

		/// <summary>
		/// Gets a value indicating whether this synchronization filter has been
		/// deleted from the database.
		/// </summary>
		/// <value>
		/// <c>true</c> if the synchronization filter has been deleted from the
		/// database; otherwise, <c>false</c>.
		/// </value>
		private bool IsDeleted { get; set; }

		/// <summary>
		/// Gets or sets the name of the synchronization filter.
		///
		/// ## Examples ##
		///
		/// ### Create a new filter ###
		///
		/// See [database.SynchronizationFilters.Add(name)](#database-synchronizationfilters-add-name).
		///
		/// ### Set the name of an existing synchronization filter. ###
		///
		/// <div class="snippet">
		/// 	<indent>object</indent>
		/// 	<var>filter</var>
		/// 	<= />
		/// 	<call neighbor="objects">
		/// 		<param name="id">0x32FB</param>
		/// 	</call>
		/// 	<ln />
		/// 	<var>filter</var>
		/// 	<op>.</op>
		/// 	<var>Name</var>
		/// 	<= />
		/// 	<string>Mobile users</string>
		/// </div>
		///
		/// The filter is automatically saved if [automaticsave](#configuration-automaticsave) is `true`.
		/// </summary>
		public string Name
		{
			get
			{
				return _filter.Name;
			}

			set
			{
				this.ValidateFilterName(value);
				if (string.Compare(value, _filter.Name) != 0)
				{
					_filter.Name = value;
					this.State = Nordalix.Database.Administration.Core.ItemState.Modified;
				}
			}
		}

		/// <summary>
		/// Gets the parent table of the synchronization filter.
		/// </summary>
		/// <value>The parent table.</value>
		public Nordalix.Database.Administration.Simple.SynchronizationTable ParentTable
		{
			get
			{
				return this.Filter.ParentTable;
			}

			internal set
			{
				bool hasChanged = false;

				if (this.Filter.ParentTable == null && value == null)
				{
					hasChanged = false;
				}
				else if (this.Filter.ParentTable == null || value == null)
				{
					hasChanged = true;
				}
				else if (this.Filter.ParentTable.Id != value.Id)
				{
					hasChanged = true;
				}

				if (hasChanged)
				{
					this.Filter.ParentTable = value;
					this.State = ItemState.Modified;
				}
			}
		}

		/// <summary>
		/// Gets the number of priority levels for this filter
		/// </summary>
		public int PriorityLevels
		{
			get { return this.Filter.PriorityLevels; }
		}

		/// <summary>
		/// Gets or sets the state of the synchronization filter.
		/// </summary>
		/// <value>The item's state.</value>
		public override ItemState State
		{
			get
			{
				return this.Filter.State;
			}

			internal set
			{
				this.Filter.State = value;
			}
		}

		/// <summary>
		/// Gets the parent synchronization filter collection.
		/// </summary>
		public SynchronizationFilterCollection SynchronizationFilters { get; private set; }

		/// <summary>
		/// Gets the synchronization filter tables.
		/// </summary>
		/// <value>The tables.</value>
		public Simple.SynchronizationTableCollection Tables
		{
			get
			{
				return this.Filter.Tables;
			}
		}

		/// <summary>
		/// Gets an XElement for the synchronization filter.
		/// </summary>
		/// <value>The XML element.</value>
		public XElement Xml
		{
			get
			{
				return this.Filter.Xml;
			}
		}

		/// <summary>
		/// Deletes the synchronization filter.
		/// </summary>
		public override void Delete()
		{
			this.State = Nordalix.Database.Administration.Core.ItemState.Deleted;
			this.Database.Users.ToArray()
				.Where(
					u => u.GetAttribute("syncfilter", 0) == this.Id)
				.ToList()
				.ForEach(
					u => u.SetAttribute("syncfilter", null));

			if (this.SynchronizationFilters != null)
			{
				this.SynchronizationFilters.Delete(this);
			}
		}

		/// <summary>
		/// Executes the batch commands for the synchronization filter.
		/// </summary>
		/// <param name="batch">The batch id.</param>
		/// <returns>
		/// <c>true</c> if the synchronization filter has changed and the changes are executed;
		/// otherwise <c>false</c>.
		/// </returns>
		internal override bool Execute(Batch batch)
		{
			if (this.State == ItemState.Deleted)
			{
				// Only delete if we added it to the database.
				if (!this.IsDeleted && this.Id > 0)
				{
					try
					{
						var storedProcedure = new StoredProcedure(this.Database, "lsp_syncremovefilter");
						storedProcedure.Parameters.Add("@@idsyncfilter", this.Id);
						storedProcedure.Execute(false);
						this.IsDeleted = true;
						_log.DebugFormat("Deleted a synchronization filter. [id={0}]", this.Id);
					}
					catch (Exception ex)
					{
						_log.ErrorFormat(
							"Failed to delete synchronization filter. [name={0}]\n{1}",
							this.Name,
							ex.Message);
						throw;
					}

					return true;
				}
			}
			else if (this.State == ItemState.Modified)
			{
				if (this.Id > 0)
				{
					try
					{
						var storedProcedure = new StoredProcedure(this.Database, "lsp_syncupdatefilter");
						storedProcedure.Parameters.Add("@@idsyncfilter", this.Id);
						storedProcedure.Parameters.Add("@@name", this.Name);
						storedProcedure.Parameters.Add("@@filter", this.Xml.ToString());
						storedProcedure.Execute(false);
					}
					catch (Exception ex)
					{
						_log.ErrorFormat(
							"Failed to update synchronization filter. [name={0}]\n{1}",
							this.Name,
							ex.Message);
						throw;
					}

					return true;
				}
			}
			else if (this.State == ItemState.New)
			{
				if (this.Id < 0)
				{
					try
					{
						var oldId = this.Id;
						var newId = 0;
						var storedProcedure = new StoredProcedure(this.Database, "lsp_syncaddfilter");

						storedProcedure.Parameters.Add("@@name", this.Name);
						storedProcedure.Parameters.Add("@@filter", this.Xml.ToString());
						storedProcedure.Parameters.Add("@@idsyncfilter", 0, ParameterDirection.InOut);

						StoredProcedureResult result = storedProcedure.Execute(false);

						if (int.TryParse(result.OutputParameters["@@idsyncfilter"].ToString(), out newId))
						{
							this.Id = newId;
						}

						foreach (User user in this.Database.Users)
						{
							if (string.Compare(user.GetAttribute("syncfilter"), oldId.ToString(), true) == 0)
							{
								user.SetAttribute("syncfilter", newId);
								if (!batch.Contains(user))
								{
									batch.AddItem(user);
								}
							}
						}

						return true;
					}
					catch (Exception ex)
					{
						_log.ErrorFormat(
							"Failed to add synchronization filter. [name={0}]\n{1}",
							this.Name,
							ex.Message);
						throw;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Loads the filter conditions.
		/// </summary>
		/// <param name="conditions">The filter conditions.</param>
		private void LoadConditions(XElement conditions)
		{
			this._conditions = new Dictionary<int, XElement>();
			if (conditions != null)
			{
				foreach (XElement condition in conditions.Descendants("synccondition"))
				{
					var idTable = condition.GetAttributeValueInt("idtable");
					if (idTable != 0 && !this._conditions.ContainsKey(idTable))
					{
						this._conditions.Add(idTable, condition);
					}
				}
			}
		}

		/// <summary>
		/// Merges synchronization filters.
		/// </summary>
		/// <param name="sourceFilter">The source filter.</param>
		/// <returns>The merged filter.</returns>
		internal Simple.SynchronizationFilter Merge(Simple.SynchronizationFilter sourceFilter)
		{
			if (sourceFilter == null)
			{
				throw new ArgumentException("sourceFilter must be specified.");
			}

			if (sourceFilter.State == ItemState.Undefined)
			{
				return sourceFilter;
			}

			this.ValidateFilterName(sourceFilter.Name);
			this._filter = sourceFilter;

			return this.ToSimple();
		}

		/// <summary>
		/// Refreshes the item from the specified source element.
		/// </summary>
		/// <param name="sourceElement">The source element.</param>
		internal void Refresh(XElement sourceElement)
		{
			if (sourceElement == null)
			{
				throw new ArgumentRequiredException("sourceElement");
			}

			this._conditions = null;
			this._filter.ParentTable = null;
			this._filter.Tables = null;
			this._filter.Name = sourceElement.Value;
			this.State = ItemState.Undefined;
		}

		/// <summary>
		/// Sets the parent table of the filter.
		/// </summary>
		/// <param name="key">The table name.</param>
		public void SetParentTable(object key)
		{
			this.Filter.SetParentTable(key);
		}

		/// <summary>
		/// Returns a simple item that represents the current item and it's child items and attributes.
		/// </summary>
		/// <returns>The simple version of the item.</returns>
		public Simple.SynchronizationFilter ToSimple()
		{
			return this.Filter.Clone();
		}

		/// <summary>
		/// Validates that there are no duplicate names when renaming a filter.
		/// </summary>
		/// <param name="name">The new name.</param>
		private void ValidateFilterName(string name)
		{
			if (string.IsNullOrWhiteSpace(name))
			{
				throw new Exception("A name is required for a synchronization filter.");
			}

			foreach (SynchronizationFilter filter in this.SynchronizationFilters)
			{
				if (filter.Id != this.Id &&
					filter.State != ItemState.Deleted &&
					string.Compare(filter.Name, name, true) == 0)
				{
					throw new Exception(
						string.Format(
							"A synchronization filter named \'{0}\' already exist.",
							name));
				}
			}
		}
	}
}
