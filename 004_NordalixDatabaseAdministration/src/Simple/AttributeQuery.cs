/*
 * Attribute that keeps a file id in the base _value while Value exposes the query text, tracking
 * edits through IsDirty.
 */
using System;
using System.Runtime.Serialization;

using Nordalix.Database.Administration.Core;

namespace Nordalix.Database.Administration.Simple
{
	[DataContract(IsReference = true)]
	public class AttributeQuery : Core.Attribute
	{
		[DataMember]
		internal string _query = string.Empty;

		internal AttributeQuery(Core.AttributeMetadata metadata, Nullable<int> idfile, string query)
			: base(metadata)
		{
			_value = idfile;
			_query = query;
		}

		public override object Value
		{
			get { return _query; }
			set
			{
				if (value != null && !(value is string))
				{
					throw new ArgumentException("value must be null or of type string.");
				}

				// Null is stored as an empty string.
				var query = (value != null) ? value.ToString() : string.Empty;

				// String Equals compares content, so assigning the same text leaves IsDirty
				// unchanged, though the notification below still fires.
				if (!_query.Equals(query))
				{
					_query = query;
					IsDirty = true;
				}

				NotifyPropertyChanged("Value");
			}
		}
	}
}
