/*
 * Attribute whose value is a Simple Category, with change tracking through IsDirty and
 * property-change notification.
 */
using System;
using System.Runtime.Serialization;

namespace Nordalix.Database.Administration.Simple
{
	[DataContract(IsReference = true)]
	public class AttributeCategory : Core.Attribute
	{
		internal AttributeCategory(Core.AttributeMetadata metadata, Category category)
			: base(metadata)
		{
			_value = category;
		}

		public override object Value
		{
			get { return _value; }
			set
			{
				if (value != null && !(value is Category))
				{
					throw new ArgumentException("value must implement 'Nordalix.Database.Administration.Simple.ICategory'.");
				}

				// When the current value is null, any assignment, including null, counts as a
				// change; otherwise Equals decides.
				if (_value == null || !_value.Equals(value))
				{
					_value = value as Category;
					IsDirty = true;
					NotifyPropertyChanged("Value");
				}
			}
		}

		public override string ToString()
		{
			if (!(_value is Category))
			{
				// With no category the text is the metadata default; otherwise it is the
				// category's Id.
				return Metadata.DefaultValue.ToString();
			}

			return (_value as Category).Id.ToString();
		}
	}
}
