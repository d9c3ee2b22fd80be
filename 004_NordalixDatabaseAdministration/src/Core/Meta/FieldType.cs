using System;
using System.Runtime.Serialization;

namespace Nordalix.Database.Administration.Core.Meta
{
	[DataContract(IsReference = true)]
	public class FieldType
	{

		#region Constructors

		/// <summary>
		/// The field type class have to be instantiated from dll.
		/// </summary>
		internal FieldType()
		{ }

		#endregion


		#region Properties

		/// <summary>
		/// Default string to present as a field type name.
		/// </summary>
		[DataMember]
		public SystemLocaleString DisplayName { get; internal set; }

		/// <summary>
		/// Current Id.
		/// </summary>
		[DataMember]
		public int Id { get; internal set; }

		/// <summary>
		/// Is active.
		/// </summary>
		[DataMember]
		public bool IsActive { get; internal set; }

		/// <summary>
		/// Is creatable.
		/// </summary>
		[DataMember]
		public bool IsCreatable { get; internal set; }

		/// <summary>
		/// Get name.
		/// </summary>
		[DataMember]
		public string Name { get; internal set; }

		#endregion


		#region Overrides

		/// <summary>
		/// Check if for equals.
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public override bool Equals(object obj)
		{
			if (Object.ReferenceEquals(obj, null))
			{
				return false;
			}

			if (Object.ReferenceEquals(obj, this))
			{
				return true;
			}

			if (obj is FieldType)
			{
				return GetHashCode() == obj.GetHashCode();
			}

			if (obj is Int32)
			{
				return this.Id == (int)obj;
			}

			int id = 0;
			if (Int32.TryParse(obj.ToString(), out id))
			{
				return Id == id;
			}

			return String.Compare(obj.ToString(), Name, StringComparison.InvariantCultureIgnoreCase) == 0;
		}

		/// <summary>
		/// Get hashcode.
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			return Id.GetHashCode();
		}

		#endregion


		/// <summary>
		/// Default display name.
		/// </summary>
		public string DefaultDisplayName
		{
			get
			{
				return DisplayName.GetString("en_us");
			}
		}
	}
}
