/*
 * Holds an attribute whose value is a localized string from the database's categories, and keeps
 * that string's list of parent attributes current. Whenever the value is loaded, replaced or
 * created, the old string unregisters this attribute and the new one registers it. On the first
 * read with no value, the getter creates a string in the metadata's source category and marks the
 * attribute dirty. Delete, DetachTemplate and ToSimple pass their work on to the held string.
 */
using Nordalix.Database.Administration.Core;
using Nordalix.Database.Administration.Core.Templates;
using System;
using System.Linq;
using System.Xml.Linq;

namespace Nordalix.Database.Administration.Full
{
	/// <summary>
	/// Represents a locale string type attribute.
	/// </summary>
	public class AttributeLocaleString : Attribute
	{
		#region Constructors
		internal AttributeLocaleString(AttributedItem owner, AttributeMetadata metadata, XAttribute value)
			: base(owner, metadata)
		{
			if (value != null && value.Value != null)
			{
				// The raw XML value is resolved through the categories, and registration below
				// runs only when that yields a LocaleString.
				_value = this.Database.Categories.LookupString(value.Value);
			}

			if (_value is LocaleString)
			{
				(_value as LocaleString).RegisterParentAttribute(this);
			}
		}
		#endregion

		//========================================================================================
		#region Properties
		/// <summary>
		/// Gets or sets the value for this attribute.
		/// </summary>
		/// <exception cref="System.ArgumentException">Thrown if the provided value is not a valid <see cref="LocaleString"/>.</exception>
		public override object Value
		{
			get
			{
				// With no value and a nonzero SourcePrm, the first read adds a new string to that
				// category and marks the attribute dirty, so a plain read can change the item.
				// With SourcePrm 0 the getter returns null.
				if (_value == null && Metadata.SourcePrm != 0)
				{
					Category locale = Database.Categories.Lookup(Metadata.SourcePrm);
					if (locale == null)
						throw new Exception(string.Format("Failed to create new locale string in the category [{0}] for the attribute [{1}]", Metadata.SourcePrm, Metadata.Name));

					_value = locale.LocaleStrings.Add();
					IsDirty = true;

					if (_value != null)
						(_value as LocaleString).RegisterParentAttribute(this);
				}

				return _value;
			}
			set
			{
				ValidateBeforeChange(value);

				LocaleString newValue = null;

				if (value != null)
				{
					// A non-null value must resolve to an existing string, while null clears the
					// attribute.
					newValue = this.Database.Categories.LookupString(value);
					if (newValue == null)
						throw new ArgumentException("value must be an existing string.");
				}

				// Null to null and equal values change nothing; otherwise the old string
				// unregisters this attribute before the new one registers it, so the old string
				// does not keep this attribute as a parent.
				if (_value != null || newValue != null)
				{
					if (_value == null || _value.Equals(newValue) == false)
					{
						if (_value != null)
						{
							(_value as LocaleString).UnregisterParentAttribute(this);
						}

						_value = newValue;
						IsDirty = true;

						if (_value != null)
						{
							(_value as LocaleString).RegisterParentAttribute(this);
						}
					}
				}
			}
		}
		#endregion

		//========================================================================================
		#region Methods
		internal override void ApplyTemplate(TemplateAttribute template)
		{
			if (template == null)
				throw new ArgumentRequiredException("template");
			if ((template is TemplateAttributeString) == false)
				throw new TemplateTypeIsNotSupportedException(template.GetType());

			LocaleString newValue = Value as LocaleString;
			if (newValue != null)
				newValue.ApplyTemplate(((TemplateAttributeString)template).Template);
		}

		internal override void Delete()
		{
			LocaleString localeString = _value as LocaleString;
			// Only a string with a negative id is deleted along with the attribute.
			if ((localeString != null) && (localeString.Id < 0))
				localeString.Delete();
		}

		internal override void DetachTemplate()
		{
			LocaleString localeString = _value as LocaleString;
			// Strings in shared categories keep their template link.
			if (localeString != null && localeString.Category.IsShared == false)
				localeString.DetachTemplate();
		}

		internal override Core.Attribute ToSimple()
		{
			Simple.LocaleString localeString = null;

			LocaleString fullLocaleString = Value as LocaleString;
			if (fullLocaleString != null)
			{
				localeString = fullLocaleString.ToSimple() as Simple.LocaleString;
				// Value is read rather than _value, so converting can first create a string. When
				// the owning item is new, the simple string is marked New as well.
				if (this.AttributedItem.State == ItemState.New)
				{
					localeString.State = ItemState.New;
				}
			}

			return new Simple.AttributeLocaleString(Metadata, localeString);
		}

		/// <summary>
		/// Returns a string that represents the current attribute.
		/// </summary>
		/// <returns>A string.</returns>
		public override string ToString()
		{
			// An unset value prints the metadata default; a set one prints the string's id.
			if (_value == null)
				return Metadata.DefaultValueToString();
			else
				return (_value as LocaleString).Id.ToString();
		}
		#endregion
	}
}
