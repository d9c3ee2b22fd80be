/*
 * Manages the database's relations, each joining a field in one table to a field in another table
 * or the same table. Relations are loaded from the relation elements of the database structure.
 * New ones can be added from a simple relation, from two tables, from two tables with field names,
 * or from a relation template. Each add first creates and inserts the two relation fields, then
 * creates the relation, adds it and assigns Field1 and Field2. A failure deletes what was created
 * and rethrows wrapped in AddRelationException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nordalix.Database.Administration.Core;
using Nordalix.Database.Administration.Core.Templates;
using Nordalix.Database.Administration.Core.Utils;

namespace Nordalix.Database.Administration.Full
{
    public class RelationCollection : AttributedItemCollection<Relation>
    {
        internal RelationCollection(Database database) : base(database)
        {
            // Each relation element of the database structure becomes a Relation bound to this
            // collection.
            Items.AddRange(database.DatabaseStructure.Elements("relation").Select(i => new Relation(database, this, i)));
        }

        /// <summary>
        /// Adds a relation from a new simple relation, keeping the ids it carries for the relation
        /// and for both fields.
        /// </summary>
        internal Relation Add(Simple.Relation simpleRelation)
        {
            if (simpleRelation == null)
            {
                throw new ArgumentRequiredException("simpleRelation");
            }

            // Only simple relations in the New state are accepted. Any other state throws
            // ItemStateException, which names New as the expected state.
            if (simpleRelation.State != ItemState.New)
            {
                throw new ItemStateException("relation", simpleRelation.Id, simpleRelation.State, ItemState.New);
            }

            Table table = Database.Tables.Lookup(simpleRelation.Field1.Table);
            if (table == null)
            {
                throw new TableDoesNotExistException(simpleRelation.Field1.Table.ToString());
            }
            Table relatedTable = Database.Tables.Lookup(simpleRelation.Field2.Table);
            if (relatedTable == null)
            {
                throw new RelatedTableDoesNotExistException(simpleRelation.Field2.Table.ToString());
            }
            if (Lookup(simpleRelation.Id) != null)
            {
                throw new ItemAlreadyAddedException("relation", simpleRelation.Id);
            }
            // A blank field name skips this check. A name already used by a field of the target
            // table is rejected before anything is created.
            if (!string.IsNullOrWhiteSpace(simpleRelation.Field1.Name) && table.Fields.Lookup(simpleRelation.Field1.Name) != null)
            {
                throw new FieldNameAlreadyExistsException(simpleRelation.Field1.Name);
            }
            if (!string.IsNullOrWhiteSpace(simpleRelation.Field2.Name) && relatedTable.Fields.Lookup(simpleRelation.Field2.Name) != null)
            {
                throw new FieldNameAlreadyExistsException(simpleRelation.Field2.Name);
            }

            Relation relation = null;
            RelationField field = null;
            RelationField relatedField = null;

            try
            {
                field = new RelationField(Database, table.Fields, simpleRelation.Field1.Id);
                // The field is inserted into its table's fields before FieldOrder is read from the
                // count, so it lands last: with three existing fields its order becomes 4.
                field.Fields.Insert(field);
                field.SetAttribute("idtable", table.Id, false);
                field.FieldOrder = field.Fields.Count;
                field.Merge(simpleRelation.Field1);
                
                relatedField = new RelationField(Database, relatedTable.Fields, simpleRelation.Field2.Id);
                relatedField.Fields.Insert(relatedField);
                relatedField.SetAttribute("idtable", relatedTable.Id, false);
                relatedField.FieldOrder = relatedField.Fields.Count;
                relatedField.Merge(simpleRelation.Field2);

                relation = new Relation(Database, this, simpleRelation.Id);
                Items.Add(relation);

                relation.Field1 = field;
                relation.Field2 = relatedField;
            }
            catch (Exception ex)
            {
                // If the relation was already created, only it is deleted. Otherwise each field
                // created so far is deleted. In both cases the original error is wrapped in
                // AddRelationException.
                if (relation != null)
                {
                    relation.Delete();
                }
                else
                {
                    if (field != null)
                    {
                        field.Delete();
                    }
                    if (relatedField != null)
                    {
                        relatedField.Delete();
                    }
                }
                throw new AddRelationException(ex);
            }
            return relation;
        }

        /// <summary>
        /// Adds a relation between two tables, given as any value the table lookup accepts, using
        /// fresh ids and no field names. The two flags go to CreateRelationField for each side.
        /// </summary>
        internal Relation Add(object table, bool fieldAsField, object relatedTable, bool relatedFieldAsField)
        {
            if (table == null)
            {
                throw new ArgumentRequiredException("table");
            }
            if (relatedTable == null)
            {
                throw new ArgumentRequiredException("relatedTable");
            }

            Table tableObj = Database.Tables.Lookup(table);
            if (tableObj == null)
            {
                throw new TableDoesNotExistException(table.ToString());
            }
            Table relatedTableObj = Database.Tables.Lookup(relatedTable);
            if (relatedTableObj == null)
            {
                throw new TableDoesNotExistException(relatedTable.ToString());
            }

            Relation relation = null;
            RelationField field = null;
            RelationField relatedField = null;

            try
            {
                field = CreateRelationField(1, tableObj, fieldAsField, relatedTableObj, relatedFieldAsField);
                // The related side gets side number 2 and the flags in swapped order. Each field
                // therefore stores its own flag as relationsingle and the other side's flag as
                // relationmaxcount.
                relatedField = CreateRelationField(2, relatedTableObj, relatedFieldAsField, tableObj, fieldAsField);

                relation = new Relation(Database, this);
                Items.Add(relation);

                relation.Field1 = field;
                relation.Field2 = relatedField;
            }
            catch (Exception ex)
            {
                if (relation != null)
                {
                    relation.Delete();
                }
                else
                {
                    if (field != null)
                    {
                        field.Delete();
                    }
                    if (relatedField != null)
                    {
                        relatedField.Delete();
                    }
                }
                throw new AddRelationException(ex);
            }

            return relation;
        }

        /// <summary>
        /// Public form of the table-pair add that also names both fields. Null, empty or whitespace
        /// names throw ArgumentRequiredException.
        /// </summary>
        public Relation Add(object table, string field, bool fieldAsField, object relatedTable, string relatedField, bool relatedFieldAsField)
        {
            if (table == null)
            {
                throw new ArgumentRequiredException("table");
            }
            if (relatedTable == null)
            {
                throw new ArgumentRequiredException("relatedTable");
            }
            if (String.IsNullOrWhiteSpace(field))
            {
                throw new ArgumentRequiredException("field");
            }
            if (String.IsNullOrWhiteSpace(relatedField))
            {
                throw new ArgumentRequiredException("relatedField");
            }

            Table tableObj = Database.Tables.Lookup(table);
            if (tableObj == null)
            {
                throw new TableDoesNotExistException(table.ToString());
            }
            Table relatedTableObj = Database.Tables.Lookup(relatedTable);
            if (relatedTableObj == null)
            {
                throw new TableDoesNotExistException(relatedTable.ToString());
            }

            // When a table relates to itself, the two field names must differ ignoring case, so
            // Parent and parent are rejected.
            if (tableObj.Id == relatedTableObj.Id && String.Compare(field, relatedField, true) == 0)
            {
                throw new ArgumentException("field and relatedField can not have the same value for a recursive relation.");
            }

            Relation relation = null;
            RelationField relationField = null;
            RelationField relatedRelationField = null;

            try
            {
                relationField = CreateRelationField(1, tableObj, fieldAsField, relatedTableObj, relatedFieldAsField);
                relationField.Name = field;

                relatedRelationField = CreateRelationField(2, relatedTableObj, relatedFieldAsField, tableObj, fieldAsField);
                relatedRelationField.Name = relatedField;

                relation = new Relation(Database, this);
                Items.Add(relation);

                relation.Field1 = relationField;
                relation.Field2 = relatedRelationField;
            }
            catch (Exception ex)
            {
                if (relation != null)
                {
                    relation.Delete();
                }
                else
                {
                    if (relationField != null)
                    {
                        relationField.Delete();
                    }
                    if (relatedRelationField != null)
                    {
                        relatedRelationField.Delete();
                    }
                }
                throw new AddRelationException(ex);
            }

            return relation;
        }

        /// <summary>
        /// Picks the first table matching each field template's table conditions, then applies each
        /// field template to its newly created field.
        /// </summary>
        public Relation Add(RelationTemplate template)
        {
            if (template == null)
            {
                throw new ArgumentRequiredException("template");
            }

            Table table = Database.Tables.ToArray().FirstOrDefault(t => t.Matches(template.Field1Template.TableConditions));
            if (table == null)
            {
                throw new TableDoesNotExistException();
            }

            Table relatedTable = Database.Tables.ToArray().FirstOrDefault(t => t.Matches(template.Field2Template.TableConditions));
            if (relatedTable == null)
            {
                throw new RelatedTableDoesNotExistException();
            }

            Relation relation = null;
            RelationField firstField = null;
            RelationField secondField = null;

            try
            {
                // Each side's flag comes from the opposite template. The first field is single
                // when the second template has relationmaxcount 1, and the reverse. A missing
                // value is read as the default 0.
                bool fieldAsField = template.Field2Template.GetAttribute("relationmaxcount", 0) == 1;
                bool relatedFieldAsField = template.Field1Template.GetAttribute("relationmaxcount", 0) == 1;

                firstField = CreateRelationField(1, table, fieldAsField, relatedTable, relatedFieldAsField);
                firstField.ApplyTemplate(template.Field1Template);
                secondField = CreateRelationField(2, relatedTable, relatedFieldAsField, table, fieldAsField);
                secondField.ApplyTemplate(template.Field2Template);

                relation = new Relation(Database, this);
                Items.Add(relation);
                relation.Field1 = firstField;
                relation.Field2 = secondField;
            }
            catch (Exception ex)
            {
                if (relation != null)
                {
                    relation.Delete();
                }
                else
                {
                    if (firstField != null)
                    {
                        firstField.Delete();
                    }
                    if (secondField != null)
                    {
                        secondField.Delete();
                    }
                }
                throw new AddRelationException(ex);
            }

            return relation;
        }

        /// <summary>
        /// Creates one side's field in table: the field is inserted into the table's fields and
        /// ordered last. It is given idtable, relationside, the related table's name,
        /// relationsingle from fieldAsField and relationmaxcount from relatedFieldAsField. A
        /// failure deletes the partial field and throws AddFieldException, which the Add methods
        /// wrap again.
        /// </summary>
        private RelationField CreateRelationField(int side, Table table, bool fieldAsField, Table relatedTable, bool relatedFieldAsField)
        {
            RelationField field = null;
            try
            {
                field = new RelationField(Database, table.Fields);
                field.Fields.Insert(field);

                field.FieldOrder = field.Fields.Count;
                field.SetAttribute("idtable", table.Id, false);
                field.SetAttribute("relationside", side, false);
                // When relatedFieldAsField is true, relationmaxcount is stored as "1"; when false,
                // it is stored as an empty string.
                field.SetAttribute("relationmaxcount", relatedFieldAsField ? "1" : String.Empty, false);
                field.SetAttribute("relationsingle", fieldAsField, false);
                field.SetAttribute("relatedtable", relatedTable.Name, false);
            }
            catch (Exception ex)
            {
                if (field != null)
                {
                    field.Delete();
                }
                throw new AddFieldException(ex);
            }
            return field;
        }

        #region Refreshing

        /// <summary>
        /// An existing relation with the same idrelation is updated from the element; only unknown
        /// ids create new Relation objects. A missing idrelation is read as 0.
        /// </summary>
        protected override Relation ProvideItemFromElement(System.Xml.Linq.XElement element)
        {
            Relation relation = Lookup(element.GetAttributeValueInt("idrelation", 0));
            if (relation != null)
            {
                relation.Refresh(element);
            }
            else
            {
                relation = new Relation(Database, this, element);
            }
            return relation;
        }

        /// <summary>
        /// Passes the current relation elements of the database structure to the base Refresh.
        /// </summary>
        public override void Refresh()
        {
            Refresh(Database.DatabaseStructure.Elements("relation"));
        }

        #endregion Refreshing
    }
}
