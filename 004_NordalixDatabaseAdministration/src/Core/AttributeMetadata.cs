/*
 * The definition of one attribute an item has, read from one <attribute> element of the attribute
 * structure (under the owner's element: <table>, <field fieldtype=..>, <file filetype=..>, ...).
 * The XML names it reads (flags are 0/1 or true/false; an absent flag is 0, except updateable):
 *   name          the attribute's name
 *   localname     id of the locale string naming it (read by AttributeMetadataCollection)
 *   datatype      ADO type code: 3 integer, 205 binary; other codes are plain text
 *   defaultvalue  the default value; for an attribute with <option>s, the value or name of one of them
 *   source        what the value refers to: string (a locale string), stringarray (several),
 *                 category, multicategory (several categories, never writable), policy, user,
 *                 file; absent for a plain value or an option list
 *   sourceprm     for source="string", the category new strings go into; for source="file", the file
 *                 type (2 and 22 are queries, 11 icons)
 *   increation    may be given when the item is created
 *   updateable    may be changed afterwards (absent: 1)
 *   nullable      may be left empty
 *   invisible     is never shown
 *   <option name value localname/>  the choices of an option list
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Linq;
using Nordalix.Database.Administration.Core.Utils;

namespace Nordalix.Database.Administration.Core
{
	/// <summary>
	/// Represents the definition of an attribute.
	/// </summary>
	[DataContract(IsReference = true)]
	public class AttributeMetadata
	{
		internal AttributeMetadata(XElement attributeElement, SystemLocaleString displayName, AttributeMetadataOptionCollection options)
		{
			if (attributeElement == null)
			{
				throw new ArgumentException("attributeElement must be specified.");
			}

			this.AttributeElement = attributeElement;
			this.DisplayName = displayName;
			this.Options = options ?? new AttributeMetadataOptionCollection();
		}

		/// <summary>
		/// Gets or sets the &lt;attribute&gt; element the definition is read from.
		/// </summary>
		[DataMember]
		internal XElement AttributeElement { get; set; }

		/// <summary>
		/// Gets the display name of the attribute.
		/// </summary>
		[DataMember]
		public SystemLocaleString DisplayName { get; internal set; }

		/// <summary>
		/// Gets the choices of an option list attribute (empty for other attributes).
		/// </summary>
		[DataMember]
		public AttributeMetadataOptionCollection Options { get; internal set; }

		public string Name
		{
			get { return this.AttributeElement.GetAttributeValueString("name"); }
		}

		public AttributeDataType DataType
		{
			get { return (AttributeDataType)this.AttributeElement.GetAttributeValueInt("datatype", 0); }
		}

		public AttributeType Type
		{
			get { return this.Source == "multicategory" ? AttributeType.MultiCategory : AttributeType.None; }
		}

		/// <summary>
		/// Gets the default value: the option it names for an option list, else the text, or null.
		/// </summary>
		public object DefaultValue
		{
			get
			{
				var value = (string)this.AttributeElement.Attribute("defaultvalue");
				if (value != null && this.HasOptions)
				{
					return this.Options.Lookup(value);
				}

				return value;
			}
		}

		public bool HasOptions
		{
			get { return this.Options.Count > 0; }
		}

		public bool InCreation
		{
			get { return this.AttributeElement.GetAttributeValueBool("increation", false); }
		}

		public bool Invisible
		{
			get { return this.AttributeElement.GetAttributeValueBool("invisible", false); }
		}

		public bool IsCategory
		{
			get { return this.Source == "category" || this.Source == "multicategory"; }
		}

		public bool IsFile
		{
			get { return this.Source == "file"; }
		}

		public bool IsLocaleString
		{
			get { return this.Source == "string"; }
		}

		public bool IsLocaleStringArray
		{
			get { return this.Source == "stringarray"; }
		}

		public bool IsNullable
		{
			get { return this.AttributeElement.GetAttributeValueBool("nullable", false); }
		}

		public bool IsPolicy
		{
			get { return this.Source == "policy"; }
		}

		public bool IsUser
		{
			get { return this.Source == "user"; }
		}

		public int SourcePrm
		{
			get { return this.AttributeElement.GetAttributeValueInt("sourceprm", 0); }
		}

		public bool Updateable
		{
			get { return this.AttributeElement.GetAttributeValueBool("updateable", true); }
		}

		private string Source
		{
			get { return this.AttributeElement.GetAttributeValueString("source").ToLowerInvariant(); }
		}

		/// <summary>
		/// Returns the default value as the text written to the structure, never null.
		/// </summary>
		public string DefaultValueToString()
		{
			var value = this.DefaultValue;
			var option = value as AttributeMetadataOption;
			if (option != null)
			{
				return option.Value.ToString();
			}

			return value == null ? string.Empty : value.ToString();
		}
	}
}
