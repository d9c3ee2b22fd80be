/*
 * Holds an attribute whose value is one of its metadata's options. Raw XML text, template values
 * and assigned values are resolved to an option through Metadata.Options.Lookup, and
 * Metadata.DefaultValue is used when nothing matches. The getter also resolves a stored value that
 * is not yet an option, so _value may briefly hold raw data.
 */
using System;

namespace Nordalix.Database.Administration.Full
{
	public class AttributeWithOptions: Attribute
	{
		#region Constructor

		internal AttributeWithOptions(AttributedItem owner, Core.AttributeMetadata metadata, System.Xml.Linq.XAttribute value): base(owner, metadata)	
		{
			// The XML text must parse as an integer option id. Non-numeric text leaves _value
			// null, so the default applies below.
			if (value != null && value.Value != null)
			{
				int id = 0;
				if (Int32.TryParse(value.Value.ToString(), out id))
				{
					this._value = Metadata.Options.Lookup(id);
				}
			}

			if (this._value == null)
			{
				this._value = (Core.AttributeMetadataOption)Metadata.DefaultValue;
			}
		}

		#endregion Constructor

		#region Public properties

		public override object Value
		{
			get
			{
				// A stored value that is not yet an option is resolved by id when its text parses
				// as an integer, for example 3 or "3". Any other value is looked up as given.
				if (this._value != null && !(this._value is Core.AttributeMetadataOption))
				{
					int id = 0;
					if (Int32.TryParse(this._value.ToString(), out id))
					{
						this._value = Metadata.Options.Lookup(id);
					}
					else
					{
						this._value = Metadata.Options.Lookup(this._value);
					}
				}
				return this._value as Core.AttributeMetadataOption;
			}
			set
			{
				ValidateBeforeChange(value);

				// An option object is stored only when the options accept it. Otherwise the
				// assignment is dropped and IsDirty stays unchanged.
				if (value is Core.AttributeMetadataOption)
				{
					if (Metadata.Options.IsValidOption((Core.AttributeMetadataOption)value))
					{
						this._value = (Core.AttributeMetadataOption)value;
						IsDirty = true;
					}
				}
				else
				{
					// Normalize the value
					Core.AttributeMetadataOption option = Metadata.Options.Lookup(value);
					if (option == null)
						option = (Core.AttributeMetadataOption)Metadata.DefaultValue;

					// Reassigning the option already held does not set IsDirty.
					if (this._value != null && option != null && !this._value.Equals(option))
					{
						this._value = option;
						IsDirty = true;
					}
				}
			}
		}

		#endregion Public properties

		#region Administration commands
		internal override void ApplyTemplate(Core.Templates.TemplateAttribute template)
		{
			if (template == null)
				throw new Core.ArgumentRequiredException("template");

			this._value = Metadata.Options.Lookup(template.Value);
			if (this._value == null)
				this._value = (Core.AttributeMetadataOption)Metadata.DefaultValue;
		}
		#endregion Administration commands

		#region Conversion

		internal override Core.Attribute ToSimple()
		{
			return new Simple.AttributeWithOptions(Metadata, this._value as Core.AttributeMetadataOption);
		}

		#endregion Conversion

		#region ToString
		public override string ToString()
		{
			Core.AttributeMetadataOption option = (Value as Core.AttributeMetadataOption);
			if (option != null)
				return option.Value.ToString();
			else
			{
				if (Metadata.DefaultValue != null)
					return Metadata.DefaultValueToString();
				else
					return string.Empty;
			}
		}
		#endregion ToString
	}
}
