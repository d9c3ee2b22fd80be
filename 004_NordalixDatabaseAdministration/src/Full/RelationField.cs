/*
 * A field of type "relation" that points at another table through a Relation with two numbered
 * sides, each holding one field. The relationside attribute picks this field's side, and
 * RelatedField returns the field on the opposite side. The relation and the related table are
 * looked up by id and cached once found. The counts can be written only while the field is new,
 * and deleting the field also deletes its relation.
 */
using System;
using System.Xml.Linq;
using Nordalix.Database.Administration.Core;
using Nordalix.Database.Administration.Full.Interfaces;
using ISimpleConverter = Nordalix.Database.Administration.Full.Interfaces.ISimpleConverter;
namespace Nordalix.Database.Administration.Full
{
	public class RelationField : Field
	{
		/// <summary>
		/// Both caches are filled by the first lookup that returns non-null and are returned from
		/// then on.
		/// </summary>
		private Table _relatedTable;
		private Relation _relation;
		public bool IsSingle
		{
			get
			{
				// Looks at the other side's MaxCount, not this field's. The field is single when
				// that count equals 1, and not single when there is no counterpart.
				return this.RelatedField != null && this.RelatedField.MaxCount == 1;
			}
		}
		public int MaxCount
		{
			get
			{
				return GetAttribute("relationmaxcount", 0);
			}
			set
			{
				SetAttribute("relationmaxcount", value);
			}
		}
		public int MinCount
		{
			get
			{
				return GetAttribute("relationmincount", 0);
			}
			set
			{
				SetAttribute("relationmincount", value);
			}
		}
		public RelationField RelatedField
		{
			get
			{
				Relation relation = this.Relation;
				if (relation == null)
				{
					return null;
				}
				// Side 1 maps to field 2 and side 2 maps to field 1. Any other side value yields
				// null.
				int side = this.Side;
				if (side == 1)
				{
					return relation.GetField(2);
				}
				if (side != 2)
				{
					return null;
				}
				return relation.GetField(1);
			}
		}
		public Table RelatedTable
		{
			get
			{
				return this._relatedTable ?? (this._relatedTable = base.Database.Tables.Lookup(GetAttribute("relatedtable")));
			}
		}
		public Relation Relation
		{
			get
			{
				return this._relation ?? (this._relation = base.Database.Relations.Lookup(GetAttribute("idrelation", 0)));
			}
			internal set
			{
				// Null is refused, and a stored idrelation other than 0 must equal the new
				// relation's id. So a field can be bound once, and after that only re-bound to the
				// same relation.
				if (value == null)
				{
					throw new Exception("A relation cannot be removed from its relation field.");
				}
				int attribute = GetAttribute("idrelation", 0);
				if (attribute != 0 && attribute != value.Id)
				{
					throw new Exception("The relation field is already associated with a relation.");
				}
				SetAttribute("idrelation", value.Id, false);
				this._relation = value;
			}
		}
		public int Side
		{
			get
			{
				return GetAttribute("relationside", 0);
			}
		}
		internal RelationField(Database database, FieldCollection fields, int idnew) : base(database, fields, "relation", idnew)
		{
		}
		internal RelationField(Database database, FieldCollection fields) : base(database, fields, "relation")
		{
		}
		internal RelationField(Database database, FieldCollection fields, XElement element) : base(database, fields, element)
		{
		}
		public override void Delete()
		{
			// The relation is deleted after the field itself, through the cached or looked-up
			// Relation.
			base.Delete();
			Relation relation = this.Relation;
			if (relation != null)
			{
				relation.Delete();
			}
		}
		internal override bool IsAttributeReadable(string name)
		{
			if (!base.IsAttributeReadable(name))
			{
				return false;
			}
			string a;
			if ((a = name.ToLower()) != null)
			{
				// relationcascadedelete is never readable on a relation field, and updateonchanges
				// is hidden when the field is single.
				if (a == "relationcascadedelete")
				{
					return false;
				}
				if (a == "updateonchanges")
				{
					return !this.IsSingle;
				}
			}
			return true;
		}
		internal override bool IsAttributeWriteable(string name)
		{
			if (!base.IsAttributeWriteable(name))
			{
				return false;
			}
			string a;
			if ((a = name.ToLower()) != null)
			{
                // The min and max counts are writable only while the field is new. updateonchanges
                // follows the same single rule as for reading.
                if (!(a == "relationmaxcount") && !(a == "relationmincount"))
				{
					if (a == "updateonchanges")
					{
						return !this.IsSingle;
					}
				}
				else
				{
					if (base.State != ItemState.New)
					{
						return false;
					}
				}
			}
			return true;
		}
		internal override void Merge(global::Nordalix.Database.Administration.Simple.AttributedItem source)
		{
			base.Merge(source);
			// Relation settings are copied from the source only into a new field, and only after
			// the base merge.
			if (base.State != ItemState.New)
			{
				return;
			}
			SetAttribute("relationside", source.GetAttribute("relationside", 0), false);
			SetAttribute("relationsingle", source.GetAttribute("relationsingle", 0), false);
			SetAttribute("relationmaxcount", source.GetAttribute("relationmaxcount"), false);
			SetAttribute("relatedtable", source.GetAttribute("relatedtable"), false);
		}
		public override SimpleItem ToSimple()
		{
			global::Nordalix.Database.Administration.Simple.RelationField relationField = new global::Nordalix.Database.Administration.Simple.RelationField(base.Id, this.FieldType, ToSimpleAttributes(), base.Template, this.RelatedTable.Id, this.RelatedField.Id);
			global::Nordalix.Database.Administration.Core.Attribute attribute = relationField.Attribute("relationsingle");
			if (attribute == null)
			{
				return relationField;
			}
			// relationsingle on the simple copy is set from IsSingle as 1 or 0, then cleared as
			// dirty.
			attribute.SetValue(this.IsSingle ? 1 : 0, false);
			attribute.IsDirty = false;
			return relationField;
		}
		public override void Validate()
		{
			base.Validate();
			// When this side has SQL after stripping, the opposite field must have SQL too.
			// Validation ends early when this side has no SQL or there is no related field.
			string strippedSqlAttribute = GetStrippedSqlAttribute("sql");
			if (string.IsNullOrWhiteSpace(strippedSqlAttribute))
			{
				return;
			}
			RelationField relatedField = this.RelatedField;
			if (relatedField == null)
			{
				return;
			}
			if (string.IsNullOrWhiteSpace(relatedField.GetStrippedSqlAttribute("sql")))
			{
				throw new VirtualRelationSqlIsNullException(relatedField.Name);
			}
		}
	}
}
