/*
 * Simple, serializable form of a report or file item: its file type plus the attributes and
 * template handed to AttributedItem.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Nordalix.Database.Administration.Simple
{
	/// <summary>
	/// Represents a report or file object.
	/// </summary>
	[DataContract(IsReference = true)]
	public class File
		: AttributedItem
	{

		internal File(int id, Administration.Core.Meta.FileType fileType, Dictionary<string, Administration.Core.Attribute> attributes, Administration.Core.Templates.Template template)
			: base(attributes, template)
		{
			this.FileType = fileType;
			this.Id = id;
			// A negative id marks an item not yet stored, so it starts as New; any other id starts
			// as Undefined.
			this.State = id < 0 ? Core.ItemState.New : Core.ItemState.Undefined;
		}

		/// <summary>
		/// Gets the file type.
		/// </summary>
		[DataMember]
		public Administration.Core.Meta.FileType FileType { get; internal set; }

	}

}
