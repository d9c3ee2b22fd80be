using System.Runtime.Serialization;
using System.Xml.Linq;

namespace Nordalix.Database.Administration.Core.Templates
{
	/// <summary>
	/// Represents a Template Attribute for a category template.
	/// </summary>
	[DataContract(IsReference = true)]
	public class TemplateAttributeCategory : TemplateAttribute
	{
		/// <summary>
		/// Initialises a new instance of this class, based on the provided
		/// <see cref="CategoryTemplate" />,
		/// </summary>
		/// <param name="element">The XML element that contains the information.</param>
		/// <param name="categoryTemplate">The <see cref="CategoryTemplate" />.</param>
		internal TemplateAttributeCategory(XElement element, CategoryTemplate categoryTemplate)
			: base(element)
		{
			if (categoryTemplate == null)
			{
				throw new ArgumentRequiredException("categoryTemplate");
			}

			this.IsAttached = categoryTemplate.IsAttached;
			this.Template = categoryTemplate;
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
		/// Gets the referenced category template.
		/// </summary>
		[DataMember]
		public CategoryTemplate Template { get; internal set; }
	}
}
