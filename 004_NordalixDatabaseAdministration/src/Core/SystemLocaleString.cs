using System;
using System.Runtime.Serialization;
using System.Xml.Linq;
using Nordalix.Database.Administration.Core.Utils;

namespace Nordalix.Database.Administration.Core
{
	/// <summary>
	/// Represents a locale string from system files.
	/// </summary>
	[DataContract(IsReference = true)]
	public class SystemLocaleString
	{
		/// <summary>
		/// Initializes a new instance of SystemLocaleString class.
		/// </summary>
		internal SystemLocaleString(int id, XElement element)
		{
			if (element == null)
			{
				throw new ArgumentException("element must be specified.");
			}

			this.OwnerElement = element;
			this.Id = id;
		}

		/// <summary>
		/// Gets the id of the category the locale string belongs to.
		/// </summary>
		public int Category
		{
			get
			{
				return this.OwnerElement.GetAttributeValueInt("idcategory");
			}
		}

		/// <summary>
		/// Gets the color value of the locale string.
		/// </summary>
		public int Color
		{
			get
			{
				return this.OwnerElement.GetAttributeValueInt("color", 0);
			}
		}

		/// <summary>
		/// Gets the id of the locale string.
		/// </summary>
		public int Id { get; set; }

		/// <summary>
		/// Determines whether the locale string is inactive or not.
		/// </summary>
		public bool Inactive
		{
			get
			{
				return this.OwnerElement.GetAttributeValueInt("inactive", 0) != 0;
			}
		}

		/// <summary>
		/// Gets or sets an Xml element representing the locale string (is
		/// an Xml element from a system file).
		/// </summary>
		[DataMember]
		internal XElement OwnerElement { get; set; }

		/// <summary>
		/// Gets the string order.
		/// </summary>
		public int StringOrder
		{
			get
			{
				return this.OwnerElement.GetAttributeValueInt("stringorder", 999);
			}
		}

		/// <summary>
		/// Gets the timestamp of the locale string.
		/// </summary>
		public string Timestamp
		{
			get
			{
				return this.OwnerElement.GetAttributeValueString("timestamp");
			}
		}

		/// <summary>
		/// Gets the display name of the locale string for the specified
		/// language.
		/// </summary>
		/// <param name="language">Language identifier, e.g. sv-se</param>
		public string GetString(string language)
		{
			var attribute = this.OwnerElement.Attribute(language);
			if (attribute == null)
			{
				throw new LanguageNotSupportedException(
					string.Format(
						"The localized string {0} does not support language '{1}'.",
						this.Id, language));
			}

			return attribute.Value;
		}
	}
}
