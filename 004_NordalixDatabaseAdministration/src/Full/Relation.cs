namespace Nordalix.Database.Administration.Full
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Linq;
    using Nordalix.Database.Administration.Core;
    using Nordalix.Database.Administration.Core.Meta;
    using Nordalix.Database.Administration.Core.Utils;
    using Nordalix.Database.Administration.Full.Interfaces;
    using Nordalix.Database.Administration.Simple;

    /// <summary>
    /// Represents a relation in the database.
    /// </summary>
    public class Relation : AttributedItem, ISimpleConverter
    {
        /// <summary>
        /// Side to fields mapping
        /// </summary>
        private Dictionary<int, RelationField> _fields = new Dictionary<int, RelationField>();

        /// <summary>
        /// Field-side to field mapping
        /// </summary>
        private Dictionary<int, int> _sides = new Dictionary<int, int>();

        /// <summary>
        /// Initializes a new instance of the <see cref="Relation"/> class.
        /// </summary>
        /// <param name="database">The database.</param>
        /// <param name="relations">Collection of relations.</param>
        internal Relation(Database database, RelationCollection relations)
            : this(database, relations, IdProvider.GetNextId())
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Relation"/> class.
        /// </summary>
        /// <param name="database">The database.</param>
        /// <param name="relations">Collection of relations.</param>
        /// <param name="idnew">The relation id.</param>
        internal Relation(Database database, RelationCollection relations, int idnew)
            : base(database, relations)
        {
            if (relations == null)
            {
                throw new ArgumentRequiredException("relations");
            }

            Relations = relations;
            Id = idnew;

            State = ItemState.New;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Relation"/> class.
        /// </summary>
        /// <param name="database">The database.</param>
        /// <param name="relations">Collection of relations.</param>
        /// <param name="field1">Field one, should set side to 1</param>
        /// <param name="field2">Field two, should set side to 2</param>
        internal Relation(Database database, RelationCollection relations, RelationField field1, RelationField field2)
            : base(database, relations)
        {
            if (relations == null)
            {
                throw new ArgumentRequiredException("relations");
            }

            if (field1 == null)
            {
                throw new ArgumentRequiredException("field1");
            }

            if (field2 == null)
            {
                throw new ArgumentRequiredException("field2");
            }

            Relations = relations;
            Id = IdProvider.GetNextId();

            State = ItemState.New;

            field1.Relation = this;
            field1.SetAttribute("relationside", 1, false);
            _sides[1] = field1.Id;
            _fields[field1.Id] = field1;

            field2.Relation = this;
            field2.SetAttribute("relationside", 2, false);
            _sides[2] = field2.Id;
            _fields[field2.Id] = field2;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Relation"/> class.
        /// </summary>
        /// <param name="database">The database.</param>
        /// <param name="relations">Collection of relations.</param>
        /// <param name="element">The relation element.</param>
        internal Relation(Database database, RelationCollection relations, XElement element)
            : base(database, relations)
        {
            if (relations == null)
            {
                throw new ArgumentRequiredException("relations");
            }

            if (element == null)
            {
                throw new ArgumentRequiredException("element");
            }

            OwnerElement = element;
            Relations = relations;

            this.InitializeFields();

            Id = element.GetAttributeValueInt("idrelation", 0);

            State = ItemState.Undefined;
        }

        /// <summary>
        /// Gets the <cref>RelationField</cref> for Field1
        /// </summary>
        public RelationField Field1
        {
            get
            {
                return this.GetField(1);
            }

            internal set
            {
                this.SetField(1, value);
            }
        }

        /// <summary>
        /// Gets the <cref>RelationField</cref> for Field2
        /// </summary>
        public RelationField Field2
        {
            get
            {
                return this.GetField(2);
            }

            internal set
            {
                this.SetField(2, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether field1 is a single field
        /// </summary>
        public bool IsField1Single
        {
            get
            {
                return this.Field2.MaxCount == 1;
            }

            set
            {
                this.Field2.MaxCount = value ? 1 : 0;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether field2 is a single field
        /// </summary>
        public bool IsField2Single
        {
            get
            {
                return this.Field1.MaxCount == 1;
            }

            set
            {
                this.Field1.MaxCount = value ? 1 : 0;
            }
        }

        /// <summary>
        /// Gets the collection of relations that this relation belongs to.
        /// </summary>
        /// <value>The collection of relations.</value>
        public RelationCollection Relations
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the item as represented in the xml structure.
        /// </summary>
        /// <returns>The xml for this item.</returns>
        public override XElement Xml
        {
            get
            {
                XElement xml = base.Xml;

                int value;
                if (_sides.TryGetValue(1, out value))
                {
                    xml.Add(new XElement("field", new XAttribute("idrelation", this.Id), new XAttribute("idfield", value), new XAttribute("side", "1")));
                }

                if (_sides.TryGetValue(2, out value))
                {
                    xml.Add(new XElement("field", new XAttribute("idrelation", this.Id), new XAttribute("idfield", value), new XAttribute("side", "2")));
                }

                return xml;
            }
        }

        /// <summary>
        /// Collects the items to be included in a batch
        /// </summary>
        /// <param name="batch">The batch.</param>
        public override void CollectBatchItems(Batch batch)
        {
            switch (this.State)
            {
                case ItemState.Undefined:
                case ItemState.Deleted:
                    break;

                default:
                    batch.AddItem(this);
                    break;
            }
        }

        /// <summary>
        /// Delete this item.
        /// </summary>
        public override void Delete()
        {
            base.Delete();
            this.DeleteField(1);
            this.DeleteField(2);
        }

        /// <summary>
        /// Gets the batch XML.
        /// </summary>
        /// <param name="batch">The batch.</param>
        /// <returns>Xml of the batch item or null.</returns>
        protected override XElement GetBatchXml(List<XElement> batch)
        {
            switch (this.State)
            {
                case ItemState.New:
                    {
                        int idfield1, idfield2;
                        if (this._sides.TryGetValue(1, out idfield1) && this._sides.TryGetValue(2, out idfield2))
                        {
                            return new XElement("relation", new XAttribute("idrelation", Id), new XAttribute("idfield1", idfield1), new XAttribute("idfield2", idfield2));
                        }
                    }

                    break;

                case ItemState.Modified:
                    return base.GetBatchXml(batch);
            }

            return null;
        }

        /// <summary>
        /// Merges all changes that has been made.
        /// </summary>
        /// <param name="source">The source.</param>
        internal override void Merge(Simple.AttributedItem source)
        {
            Simple.Relation sourceRelation = source as Simple.Relation;

            if (sourceRelation == null)
            {
                return;
            }

            base.Merge(source);

            if (sourceRelation.Field1.State != ItemState.Undefined)
            {
                this.Field1.Merge(sourceRelation.Field1);
            }

            if (sourceRelation.Field2.State != ItemState.Undefined)
            {
                this.Field2.Merge(sourceRelation.Field2);
            }
        }

        /// <summary>
        /// Refreshes the internal data based on new xml element
        /// </summary>
        /// <param name="ownerElement">The new element</param>
        internal override void Refresh(XElement ownerElement)
        {
            base.Refresh(ownerElement);
            this.InitializeFields();
        }

        /// <summary>
        /// Converts this Relation to its simple counterpart
        /// </summary>
        /// <returns>a populated <see cref="Simple.Relation">Relation</see></returns>
        public SimpleItem ToSimple()
        {
            return new Simple.Relation(
                 this.Id,
                 this.ToSimpleAttributes(),
                 this.Field1.ToSimple() as Simple.RelationField,
                 this.Field2.ToSimple() as Simple.RelationField);
        }

        /// <summary>
        /// Deletes and removes the relation field for the specified side.
        /// </summary>
        /// <param name="side">The side of the field to delete.</param>
        private void DeleteField(int side)
        {
            int fieldId;
            if (_sides.TryGetValue(side, out fieldId))
            {
                RelationField field;
                if (!_fields.TryGetValue(fieldId, out field))
                {
                    field = this.Database.Tables.LookupField(fieldId) as RelationField;
                }

                if (field != null && field.State != ItemState.Deleted)
                {
                    field.Delete();
                }
            }
        }

        /// <summary>
        /// Gets the relation field for the specified side.
        /// </summary>
        /// <param name="side">Id of side to get.</param>
        /// <returns>RelationField object that has been set for the specified side.</returns>
        public RelationField GetField(int side)
        {
            RelationField result = null;
            int fieldId;
            if (!_sides.TryGetValue(side, out fieldId))
            {
                throw new Exception(string.Format("The relation does not have a field where side is [{0}]", side));
            }

            if (!_fields.TryGetValue(fieldId, out result))
            {
                result = this.Database.Tables.LookupField(fieldId) as RelationField;

                if (result == null)
                {
                    throw new Exception(string.Format("There is no relation field where id is [{0}].", fieldId));
                }

                _fields.Add(fieldId, result);
            }

            return result;
        }

        /// <summary>
        /// Initializes the fields.
        /// </summary>
        private void InitializeFields()
        {
            _sides.Clear();
            _fields.Clear();

            if (OwnerElement != null)
            {
                foreach (var fieldElement in OwnerElement.Elements("field"))
                {
                    _sides.Add(fieldElement.GetAttributeValueInt("side", 0), fieldElement.GetAttributeValueInt("idfield", 0));
                }
            }
        }

        /// <summary>
        /// Sets the relation field for the specified side.
        /// </summary>
        /// <param name="side">Id of side to set.</param>
        /// <param name="relationField">RelationField object to associate with the specified side.</param>
        private void SetField(int side, RelationField relationField)
        {
            RelationField existingField = relationField != null ? this.Database.Tables.LookupField(relationField.Id) as RelationField : null;
            if (existingField == null)
            {
                throw new ArgumentException("A valid field must be specified.");
            }

            int currentFieldId;
            if (_sides.TryGetValue(side, out currentFieldId) && currentFieldId != existingField.Id)
            {
                throw new Exception(string.Format("The relation is already associated with the field [{0}] where side is [{1}]", currentFieldId, side));
            }

            if (existingField.GetAttribute("idrelation", 0) != this.Id)
            {
                existingField.Relation = this;
            }

            if (existingField.Side != side)
            {
                existingField.SetAttribute("relationside", side, false);
            }

            _sides[side] = existingField.Id;
            _fields[relationField.Id] = existingField;
        }
    }
}
