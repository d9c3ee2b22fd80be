using System.Runtime.Serialization;
using System.Xml.Linq;

namespace Nordalix.Database.Administration.Core.Templates
{
	/// <summary>
	/// Represents a Template Attribute for a string template.
	/// </summary>
	[DataContract(IsReference = true)]
	public class TemplateAttributeString : TemplateAttribute
	{
		/// <summary>
		/// Initialises a new instance of this class, based on the provided
		/// <see cref="StringTemplate" />,
		/// </summary>
		/// <param name="element">The XML element that contains the information.</param>
		/// <param name="stringTemplate">The <see cref="StringTemplate" />.</param>
		internal TemplateAttributeString(XElement element, StringTemplate stringTemplate)
			: base(element)
		{
			if (stringTemplate == null)
			{
				throw new ArgumentRequiredException("stringTemplate");
			}

			this.IsAttached = stringTemplate.IsAttached;
			this.Template = stringTemplate;
		}

		/// <summary>
		/// Gets a value indicating whether this instance is template.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance is template; otherwise, <c>false</c>.
		/// </value>
		public override bool IsTemplate
		{
			get { return true; }
		}

		/// <summary>
		/// Gets the referenced string template.
		/// </summary>
		[DataMember]
		public StringTemplate Template { get; internal set; }
	}
}
