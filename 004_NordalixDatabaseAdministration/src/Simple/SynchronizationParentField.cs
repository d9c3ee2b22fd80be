using System.Runtime.Serialization;

namespace Nordalix.Database.Administration.Simple
{
	/// <summary>
	/// Represents a synchronization parent field.
	/// </summary>
	[DataContract(IsReference = true)]
	public class SynchronizationParentField
	{
		/// <summary>
		/// Gets the field display name.
		/// </summary>
		[DataMember]
		public string DisplayName { get; internal set; }

		/// <summary>
		/// Gets the field id.
		/// </summary>
		[DataMember]
		public int Id { get; internal set; }

		/// <summary>
		/// Gets the field name.
		/// </summary>
		[DataMember]
		public string Name { get; internal set; }
	}
}
