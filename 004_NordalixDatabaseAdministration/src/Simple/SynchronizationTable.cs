using System.Linq;
using System.Xml.Linq;
using Nordalix.Database.Administration.Core.Utils;
using System.Runtime.Serialization;

namespace Nordalix.Database.Administration.Simple
{
	/// <summary>
	/// Represents a table in a tag based synchronization.
	/// </summary>
	[DataContract(IsReference = true)]
	public class SynchronizationTable : Item
	{
		#region Backing fields for data contract serialization

		[DataMember]
		internal bool _isActive;
		[DataMember]
		internal bool _isDirty;

		#endregion

		/// <summary>
		/// Initializes a new instance of the SynchronizationTable class.
		/// </summary>
		internal SynchronizationTable()
		{
			IsDirty = false;
			IsActive = true;
			Priority = 0;
		}

		[DataMember]
		internal SynchronizationTable[] Children { get; set; }

		/// <summary>
		/// Gets the display name of the table.
		/// </summary>
		[DataMember]
		public string DisplayName { get; internal set; }

		/// <summary>
		/// Gets the optional filter for the table.
		/// </summary>
		[DataMember]
		public SynchronizationFilter Filter { get; internal set; }

		/// <summary>
		/// Specifies whether the table is active.
		/// 
		/// Note: A table with priority 1 is always considered active, and
		/// an inactive table results in the value 999 for the attribute
		/// 'tablepriority' of the xml element representing the table.
		/// </summary>
		public bool IsActive
		{
			get { return _isActive || this.Priority == 1; }
			set
			{
				if (_isActive != value)
				{
					_isActive = value;
					_isDirty = true;
				}
			}
		}

		/// <summary>
		/// Gets or sets whether the table is dirty.
		/// </summary>
		internal bool IsDirty
		{
			get
			{
				if (_isDirty)
				{
					return true;
				}
				else if (this.Query != null && this.Query.IsDirty)
				{
					return true;
				}
				else if (this.Parents != null && this.Parents.IsDirty)
				{
					return true;
				}

				return false;
			}

			set
			{
				_isDirty = value;

				if (value == false)
				{
					if (this.Query != null)
					{
						this.Query.IsDirty = false;
					}
					if (this.Parents != null)
					{
						this.Parents.IsDirty = false;
					}
				}
			}
		}

		/// <summary>
		/// Gets whether the table is standalone, i.e. its priority is 0.
		/// </summary>
		public bool IsStandAlone
		{
			get { return this.Priority == 0; }
		}

		/// <summary>
		/// Gets/Sets whether the assigned priority for the table is 0 or
		/// 999, which means it is 'unbound', i.e. not a part of any
		/// relationship between tables.
		/// When set, a priority of 0 or 999 is given corresponding to
		/// whether the table is marked as IsActive or not.
		/// The actual priority can later be specifically set using the
		/// Priority property.
		/// </summary>
		public bool IsUnbound
		{
			get { return this.Priority == 0 || this.Priority == 999; }
			set { this.Priority = IsActive ? 0 : 999; }
		}

		/// <summary>
		/// Gets the table label name.
		/// </summary>
		[DataMember]
		public string LabelName { get; internal set; }

		/// <summary>
		/// Gets the table label value.
		/// </summary>
		[DataMember]
		public int LabelValue { get; internal set; }

		/// <summary>
		/// Gets the name of the table.
		/// </summary>
		[DataMember]
		public string Name { get; internal set; }


		/// <summary>
		/// Gets a collection of table parent fields.
		/// </summary>
		[DataMember]
		public SynchronizationParentCollection Parents { get; internal set; }

		/// <summary>
		/// Gets the priority of the table.
		/// </summary>
		[DataMember]
		public int Priority { get; internal set; }

		/// <summary>
		/// Gets the query statement for the table. The query is assigned from the scope
		/// of synchronization.
		/// </summary>
		[DataMember]
		public SynchronizationQuery Query { get; internal set; }

		/// <summary>
		/// Gets an Xml representation of the current table (for MC usage).
		/// </summary>
		public XElement Xml
		{
			get
			{
				var priority = new XAttribute("tablepriority", Priority);
				var syncCondition = new XElement("synccondition",
					new XAttribute("idtable", Id.ToString()),
					priority);

				if (IsActive)
				{
					syncCondition.Add(Query.Xml);
					if (Priority > 1 && Parents.IsActive)
					{
						syncCondition.Add(Parents.Xml);
					}
					// Not a standalone and any of its parents are inactive.
					// NOTE: IsActive of ParentTables is taken into account in IsEnabled.
					else if (Priority != 1)
					{
						priority.Value = "0";
					}
				}
				else
				{
					priority.Value = "999";
				}

				return syncCondition;
			}
		}

		internal bool IsParentTo(SynchronizationTable table)
		{
			return this.Children.Any((t) => t == table);
		}
	}
}
