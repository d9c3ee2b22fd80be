using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace Nordalix.Database.Administration.Core.Templates
{
	/// <summary>
	/// Represents a category template.
	/// 
	/// A category template is used to define which string templates a <see cref="Core.Category" />
	/// should have attached.
	/// </summary>
	[DataContract(IsReference = true)]
	public class CategoryTemplate : Template
	{
		[DataMember]
		internal List<StringTemplate> _stringTemplates;

		internal CategoryTemplate(TemplateCollection collection, XElement element)
			: base(collection, element)
		{
		}

		/// <summary>
		/// Gets a value indicating whether this <see cref="CategoryTemplate"/> is shared.
		/// </summary>
		/// <value><c>true</c> if shared; otherwise, <c>false</c>.</value>
		public bool IsShared
		{
			get
			{
				return this.GetProperty("shared", false);
			}
		}

		/// <summary>
		/// Gets the referenced string templates.
		/// </summary>
		/// <exception cref="InvalidTemplateTypeException">A referenced template was not a string template.</exception>
		public StringTemplate[] StringTemplates
		{
			get
			{
				if (this._stringTemplates == null)
				{
					this._stringTemplates = new List<StringTemplate>();

					foreach (Template template in this.GetTemplates())
					{
						if (!(template is StringTemplate))
						{
							throw new InvalidTemplateTypeException(template, typeof(StringTemplate));
						}

						this._stringTemplates.Add(template as StringTemplate);
					}
				}

				return this._stringTemplates.ToArray();
			}
		}
	}
}
