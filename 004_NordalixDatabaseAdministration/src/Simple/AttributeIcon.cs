/*
 * Attribute that keeps an icon file id in the base _value while Value reads and writes the icon
 * bytes.
 */
using System;
using System.Runtime.Serialization;

namespace Nordalix.Database.Administration.Simple
{
	[DataContract(IsReference = true)]
	public class AttributeIcon : Core.Attribute
	{
		[DataMember]
		internal byte[] _fileData;

		internal AttributeIcon(Core.AttributeMetadata metadata, Nullable<int> idfile, byte[] fileData)
			: base(metadata)
		{
			_value = idfile;
			_fileData = fileData;
		}

		public override object Value
		{
			get { return _fileData; }
			set
			{
				if (value != null && !(value is byte[]))
				{
					throw new ArgumentException("value must be of type byte[].");
				}

				// Arrays compare by reference, so a new array with identical bytes still marks the
				// attribute dirty.
				if (_fileData == null || !_fileData.Equals(value))
				{
					_fileData = value as byte[];
					IsDirty = true;
				}

				// The notification fires on every set, changed or not, under the metadata name.
				NotifyPropertyChanged(Metadata.Name);
			}
		}
	}
}
