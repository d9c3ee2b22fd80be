/*
 * Attribute whose value is a Policy or null; setting it rejects other types and marks the
 * attribute dirty only when the value changes.
 */
using System;
using System.Runtime.Serialization;
using Nordalix.Database.Administration.Core;

namespace Nordalix.Database.Administration.Simple
{

	/// <summary>
	/// Represents a attribute Policy.
	/// </summary>
	[DataContract(IsReference = true)]
	public class AttributePolicy
		: Core.Attribute
	{
		internal AttributePolicy(AttributeMetadata metadata, Policy policy)
			: base(metadata)
		{
			_value = policy;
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
				if (value != null && !(value is Policy))
				{
					throw new ArgumentException("value must be of type 'Nordalix.Database.Administration.Simple.IPolicy'.");
				}

				// Equals is called on the old value, so a null old value always counts as a
				// change, even when null is set again; NotifyPropertyChanged fires on every set,
				// changed or not.
				if (_value == null || !(_value.Equals(value)))
				{
					_value = value as Policy;
					this.IsDirty = true;
				}

				base.NotifyPropertyChanged("Value");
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
				return (_value as Policy).Id.ToString();
			}
		}

	}

}
