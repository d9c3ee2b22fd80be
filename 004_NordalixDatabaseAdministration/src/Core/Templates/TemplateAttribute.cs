using System.Runtime.Serialization;
using System.Xml.Linq;
using Nordalix.Database.Administration.Core.Utils;

namespace Nordalix.Database.Administration.Core.Templates
{
	/// <summary>
	/// Represents a custom field definition.
	/// </summary>
	[DataContract(IsReference = true)]
	[KnownType(typeof(TemplateAttributeString))]
	[KnownType(typeof(TemplateAttributeCategory))]
	public class TemplateAttribute
	{
		/// <summary>
		/// Initialises a new instance of this class based on the provided attribute XML
		/// element data.
		/// </summary>
		/// <param name="element">The XML element that contains the information.</param>
		protected TemplateAttribute(XElement element)
			: this(element, false)
		{
		}

		/// <summary>
		/// Initialises a new instance of this class based on the provided attribute XML
		/// element data.
		/// </summary>
		/// <param name="element">The XML element that contains the information.</param>
		/// <param name="isAttached">
		/// <see langword="true" /> if this attribute is for an attached database;
		/// otherwise <see langword="false" />.
		/// </param>
		internal TemplateAttribute(XElement element, bool isAttached)
		{
			if (element == null)
			{
				throw new ArgumentRequiredException("element");
			}

			this.IsAttached = isAttached;
			this.Name = element.GetAttributeValueString("name");
			this.Value = element.GetAttributeValueString("defaultvalue");
			this.IsWriteable = (element.GetAttributeValueInt("updateable", 1) == 1);
		}

		/// <summary>
		/// Gets a value indicating whether this attribute is from an attached database or not.
		/// </summary>
		[DataMember]
		public bool IsAttached { get; internal set; }

		/// <summary>
		/// Gets a value indicating whether this instance is template.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is template; otherwise, <c>false</c>.
		/// </value>
		public virtual bool IsTemplate
		{
			get { return false; }
		}

		/// <summary>
		/// Gets a value indicating whether this field is writeable.
		/// </summary>
		/// <value><c>true</c> if this field is writeable; otherwise, <c>false</c>.</value>
		[DataMember]
		public bool IsWriteable { get; internal set; }

		/// <summary>
		/// Gets the name of the template attribute.
		/// </summary>
		[DataMember]
		public string Name { get; internal set; }

		/// <summary>
		/// Gets the value of the template attribute.
		/// </summary>
		[DataMember]
		public string Value { get; internal set; }
	}
}
