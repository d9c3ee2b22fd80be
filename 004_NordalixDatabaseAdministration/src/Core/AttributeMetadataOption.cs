using System;
using System.Runtime.Serialization;
using System.Xml.Linq;
using Nordalix.Database.Administration.Core.Utils;

namespace Nordalix.Database.Administration.Core
{
	/// <summary>
	/// Represents a meta data option.
	/// </summary>
	[DataContract(IsReference = true)]
	public class AttributeMetadataOption
	{
		/// <summary>
		/// Initializes a new instance of AttributeMetadataOption class.
		/// </summary>
		/// <param name="element">
		/// An xml element describing the meta data option.
		/// </param>
		internal AttributeMetadataOption(XElement element,
			SystemLocaleString localeString)
		{
			if (element == null)
			{
				throw new ArgumentException("element must be specified.");
			}

			this.OptionElement = element;
			this.DisplayName = localeString;
		}

		/// <summary>
		/// Gets the default display name of the option.
		/// </summary>
		public string DefaultDisplayName
		{
			get { return this.DisplayName.GetString("en_us"); }
		}

		/// <summary>
		/// Gets the display name of the option.
		/// </summary>
		[DataMember]
		public SystemLocaleString DisplayName { get; internal set; }

		/// <summary>
		/// Gets the name of the option.
		/// </summary>
		public string Name
		{
			get { return this.OptionElement.GetAttributeValueString("name"); }
		}

		/// <summary>
		/// Gets or sets an Xml element representing the option (is an
		/// Xml element from a system file).
		/// </summary>
		[DataMember]
		internal XElement OptionElement { get; set; }

		/// <summary>
		/// Gets the value of the option.
		/// </summary>
		public int Value
		{
			get { return this.OptionElement.GetAttributeValueInt("value", 0); }
		}

		/// <summary>
		/// Determines whether the specified object is equal to the current one.
		/// </summary>
		/// <param name="obj">The object to compare with the current object.</param>
		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}

			if (obj is AttributeMetadataOption)
			{
				return this.Value == (obj as AttributeMetadataOption).Value;
			}
			else if (obj.GetType() == typeof(int))
			{
				return this.Value == (int)obj;
			}

			var id = 0;
			if (int.TryParse(obj.ToString(), out id))
			{
				return this.Value == id;
			}

			return string.Compare(this.Name, obj.ToString(), StringComparison.CurrentCultureIgnoreCase) == 0;
		}

        /// <summary>
        /// Returns the hash code of the object.
        /// </summary>
        /// <returns>The hash code of the option value.</returns>
        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

	}
}
