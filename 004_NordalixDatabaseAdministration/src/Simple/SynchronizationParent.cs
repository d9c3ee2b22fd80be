using System;
using System.Runtime.Serialization;
using System.Xml.Linq;
using Nordalix.Database.Administration.Core.Utils;

namespace Nordalix.Database.Administration.Simple
{
	/// <summary>
	/// Represents a table parent field used in synchronization.
	/// </summary>
	[DataContract(IsReference = true)]
	public class SynchronizationParent
	{
		#region Backing fields for data contract serialization

		[DataMember]
		internal bool _isActive = true;

		#endregion

		/// <summary>
		/// Creates a new instance of SynchronizationParent class.
		/// </summary>
		internal SynchronizationParent(
			SynchronizationTable table,
			SynchronizationTable parentTable,
			SynchronizationParentField parentField)
		{
			if (table == null)
			{
				throw new ArgumentNullException("table must be specified.");
			}
            if (parentField == null)
			{
                throw new ArgumentNullException("parentField must be specified.");
            }
			if (parentTable == null)
			{
                throw new ArgumentNullException("parentTable must be specified.");
			}

			this.Table = table;
			this.ParentField = parentField;
			this.ParentTable = parentTable;
		}

		/// <summary>
		/// Gets an unique identifier for the parent field.
		/// </summary>
		public string Id
		{
			get { return string.Format("{0}.{1}", this.ParentTable.Name, this.ParentField.Name); }
		}

		/// <summary>
		/// Gets or sets whether the table is active, i.e. enabled and switched on.
		/// </summary>
		public bool IsActive
		{
			get { return this._isActive && this.IsEnabled; }
			set
			{
				if (this._isActive != value)
				{
					this._isActive = value;
					this.IsDirty = true;
				}
			}
		}

		/// <summary>
		/// Gets the dirty state of the object.
		/// </summary>
		[DataMember]
		internal bool IsDirty { get; set; }

		/// <summary>
		/// Gets whether the parent can be switched on or not.
		/// </summary>
		public bool IsEnabled
		{
			get
			{
				if (!this.ParentTable.IsActive)
				{
					return false;
				}
				if (this.Table.IsStandAlone || this.ParentTable.IsStandAlone)
				{
					return false;
				}
				if (this.Table.Priority == 1)
				{
					return false;
				}
				if (this.ParentTable.Priority == 1)
				{
					return true;
				}
				if (!this.ParentTable.Parents.IsActive)
				{
					return false;
				}
                
				return true;
			}
		}

		/// <summary>
		/// Gets whether the parent table is considered 'unbound'.
		/// </summary>
		public bool IsUnbound
		{
			get { return this.ParentTable.IsUnbound; }
		}

		/// <summary>
		/// Gets the parent field.
		/// </summary>
		[DataMember]
		public SynchronizationParentField ParentField { get; internal set; }

		/// <summary>
		/// Gets the parent table.
		/// </summary>
		[DataMember]
		public SynchronizationTable ParentTable { get; internal set; }

		/// <summary>
		/// Gets the table field belongs to.
		/// </summary>
		[DataMember]
		public SynchronizationTable Table { get; internal set; }

		/// <summary>
		/// Gets an Xml representation of the current parent field (for MC usage).
		/// </summary>
		public XElement Xml
		{
			get
			{
				if (IsActive)
				{
					return new XElement("parent",
						new XAttribute("idtable", ParentTable.Id),
						new XAttribute("field", ParentField.Name)
						);
				}

				return null;
			}
		}
	}
}
