/*
 * Attribute whose value is a LocaleString or null, and whose string form is the LocaleString Id,
 * or the metadata default when no value is held.
 */
using System;
using System.Runtime.Serialization;
using Nordalix.Database.Administration.Core;

namespace Nordalix.Database.Administration.Simple
{

	/// <summary>
	/// Represents a attribute LocaleString.
	/// </summary>
	[DataContract(IsReference = true)]
	public class AttributeLocaleString
		: Core.Attribute
	{
		internal AttributeLocaleString(AttributeMetadata metadata, LocaleString localeString)
			: base(metadata)
		{
			_value = localeString;
		}

		/// <summary>
		/// Gets an indication whether this instance is marked as dirty. (Override).
		/// </summary>
		public override bool IsDirty
		{
			// While a value is held, dirtiness comes from the LocaleString's own State, so edits
			// made inside it count without setting the flag, and the base flag is ignored; only a
			// null value falls back to the base flag.
			get
			{
				if (_value == null)
					return base.IsDirty;
				else
					return (((LocaleString)_value).State != ItemState.Undefined);
			}
			internal set
			{
				base.IsDirty = value;
			}
		}

		/// <summary>Gets or sets the attribute value. (Override)</summary>
		/// <value>The attribute value.</value>
		public override object Value
		{
			get
			{
				return _value;
			}
			set
			{
				if (value != null && !(value is LocaleString))
				{
					throw new ArgumentException("value must implement 'Nordalix.Database.Administration.Simple.LocaleString'.");
				}

				// A null old value always counts as a change; setting a different LocaleString
				// also sets the base flag, which is read again only once the value is null.
				if (_value == null || !(_value.Equals(value)))
				{
					_value = value as LocaleString;
					this.IsDirty = true;
				}
			}
		}

		/// <summary>
		/// Returns a string representation of this instance.
		/// </summary>
		/// <returns>A string representation of this instance.</returns>
		public override string ToString()
		{
			if (_value == null)
			{
				return base.Metadata.DefaultValue.ToString();
			}
			else
			{
				return ((LocaleString)_value).Id.ToString();
			}
		}

	}

}
