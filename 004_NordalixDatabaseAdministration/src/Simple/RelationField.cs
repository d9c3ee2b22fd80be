/*
 * Field that links to a field of another table. It reads relation limits from attributes and adds
 * rules on which attributes can be read or written.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;

using Nordalix.Database.Administration.Core;
using Nordalix.Database.Administration.Core.Meta;
using Nordalix.Database.Administration.Core.Templates;

namespace Nordalix.Database.Administration.Simple
{
	[DataContract(IsReference = true)]
	public class RelationField : Field
	{
		internal RelationField(int id, FieldType fieldType, Dictionary<string, Core.Attribute> attributes, Template template, int relatedTable, int relatedField)
			: base(id, fieldType, attributes, template)
		{
			RelatedTable = relatedTable;
			RelatedField = relatedField;
		}

		public bool IsSingle
		{
			get { return GetAttribute("relationsingle", false); }
		}

		public int MaxCount
		{
			get
			{
				var maxCount = GetAttribute("relationmaxcount", -1);
				// A zero, negative or missing count reads as -1: a stored 5 returns 5, and a
				// stored 0 returns -1.
				return maxCount <= 0 ? -1 : maxCount;
			}
			// Values of 0 or less are stored as an empty string rather than as a number.
			set { SetAttribute("relationmaxcount", value > 0 ? value.ToString(CultureInfo.InvariantCulture) : string.Empty); }
		}

		public int MinCount
		{
			get { return GetAttribute("relationmincount", 0); }
			set { SetAttribute("relationmincount", value); }
		}

		[DataMember]
		public int RelatedField { get; internal set; }

		[DataMember]
		public int RelatedTable { get; internal set; }

		public int Side
		{
			get { return GetAttribute("relationside", 0); }
		}

		internal override bool IsAttributeReadable(string name)
		{
			if (!base.IsAttributeReadable(name))
				return false;

			// Names are lowercased, so matching ignores case, and any name the base rejects stays
			// rejected.
			switch (name.ToLower())
			{
				case "relationcascadedelete":
					// The cascade-delete attribute is never readable here.
					return false;

				case "updateonchanges":
					return !IsSingle;
			}

			return true;
		}

		internal override bool IsAttributeWriteable(string name)
		{
			if (!base.IsAttributeWriteable(name))
				return false;

			switch (name.ToLower())
			{
				case "relationmaxcount":
				case "relationmincount":
					// The minimum and maximum counts can only be edited while the field is New.
					if (State != ItemState.New)
						return false;
					break;

				case "updateonchanges":
					// For single relations, the update-on-changes attribute is neither readable
					// nor writable.
					return !IsSingle;
			}

			return true;
		}
	}
}
