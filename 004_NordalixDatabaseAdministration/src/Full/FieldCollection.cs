using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using log4net;
using Nordalix.Database.Administration.Core;
using Nordalix.Database.Administration.Core.Meta;
using Nordalix.Database.Administration.Core.Templates;
using Nordalix.Database.Administration.Core.Utils;
using Nordalix.Database.Administration.Full.Meta;
using Nordalix.Database.Administration.Simple;

namespace Nordalix.Database.Administration.Full
{
    /// <summary>
    /// Represents a collection of fields.
    /// </summary>
    public class FieldCollection : AttributedItemCollection<Field>
    {
        /// <summary>
        /// The id of the user field type.
        /// </summary>
        private const int UserFieldTypeId = 17;

        /// <summary>
        /// Initializes a new instance of the <see cref="FieldCollection"/> class.
        /// </summary>
        /// <param name="database">The database.</param>
        /// <param name="table">The table.</param>
        internal FieldCollection(Database database, Table table)
            : base(database)
        {
            if (table == null)
            {
                throw new ArgumentException("table must be specified.");
            }

            Table = table;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FieldCollection" /> class.
        /// </summary>
        /// <param name="database">The database.</param>
        /// <param name="table">The table.</param>
        /// <param name="parentElement">The parent element.</param>
        /// <exception cref="System.ArgumentException">The table must be specified.;table</exception>
        /// <exception cref="System.ArgumentException">The parent element must be specified.;parentElement</exception>
        internal FieldCollection(Database database, Table table, XElement parentElement)
            : base(database)
        {
            if (table == null)
            {
                throw new ArgumentException("table must be specified.");
            }

            if (parentElement == null)
            {
                throw new ArgumentException("parentElement must be specified.");
            }

            Table = table;
            ParentElement = parentElement;

            Field field;
            foreach (var element in ParentElement.Elements("field"))
            {
                field = LoadField(element);
                if (field != null)
                {
                    Items.Add(field);
                }
            }
        }

        /// <summary>
        /// Gets or sets the parent element.
        /// </summary>
        /// <value>
        /// The parent element.
        /// </value>
        private XElement ParentElement { get; set; }

        /// <summary>
        /// Gets the table.
        /// </summary>
        /// <value>
        /// The table.
        /// </value>
        public Table Table { get; private set; }

        /// <summary>
        /// Loads the specified simple field to add the field collection of loaded fields.
        /// </summary>
        /// <param name="simpleField">The simple field.</param>
        /// <returns>The loaded field.</returns>
        /// <exception cref="ArgumentRequiredException">The arguemnt simpleField is required.;simpleField</exception>
        /// <exception cref="AddFieldException">There has occured an error while adding the field. See ;InnerException</exception>
        /// <exception cref="ItemAlreadyAddedException">There is already a field with the specified id.;field;id</exception>
        /// <exception cref="ItemStateException">Only New fields can be added.;field;id;state</exception>
        internal Field Add(Simple.Field simpleField)
        {
            if (simpleField == null)
            {
                throw new ArgumentRequiredException("simpleField");
            }

            if (simpleField.State != ItemState.New)
            {
                throw new ItemStateException("field", simpleField.Id, simpleField.State, ItemState.New);
            }

            if (Lookup(simpleField.Id) != null)
            {
                throw new ItemAlreadyAddedException("field", simpleField.Id);
            }

            if (!string.IsNullOrWhiteSpace(simpleField.Name))
            {
                if (Lookup(simpleField.Name) != null)
                {
                    throw new FieldNameAlreadyExistsException(simpleField.Name);
                }
            }

            Field field = null;

            try
            {
                field = CreateField(simpleField.FieldType, simpleField.Id);
                field.Merge(simpleField);
                _log.InfoFormat("Added field. [name={0}]", field.Name);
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

        /// <summary>
        /// Adds the specified field type.
        /// </summary>
        /// <param name="fieldType">Type of the field.</param>
        /// <returns>The added field.</returns>
        internal Field Add(FieldType fieldType)
        {
            Field field = null;

            try
            {
                field = CreateField(fieldType, null);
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

        /// <summary>
        /// Adds the specified field.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="type">The type.</param>
        /// <returns>The added field.</returns>
        /// <exception cref="ArgumentRequiredException">The arguemnt name is required.;name</exception>
        /// <exception cref="ArgumentRequiredException">The arguemnt type is required.;type</exception>
        /// <exception cref="AddFieldException">There has occured an error while adding the field. See ;InnerException</exception>
        /// <exception cref="FieldNameAlreadyExistsException">A field with the specified name already exists.;name</exception>
        /// <exception cref="InvalidFieldTypeException">The field type is invalid.;fieldType</exception>
        /// <exception cref="TableAlreadyHasUserFieldException">The table already has a user field (UFx).;tableName</exception>
        /// <exception cref="AddTableFieldToViewException">Tables of view type cannot have table fields.;name</exception>
        public Field Add(string name, object type)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentRequiredException("name");
            }

            if (Lookup(name) != null)
            {
                throw new FieldNameAlreadyExistsException(name);
            }

            Field field = null;

            try
            {
                field = CreateField(type, null);
                field.Name = name;

                _log.InfoFormat("Added field. [table={0}, name={1}, type={2}]", Table.Name, name, field.FieldType.Name);
            }
            catch (Exception ex)
            {
                if (field != null)
                {
                    field.Delete();
                }

                throw new AddFieldException(name, ex);
            }

            return field;
        }

        /// <summary>
        /// Adds a field to this collection based on 
        /// the specified template.
        /// </summary>
        /// <param name="template">The template.</param>
        /// <returns>The added field.</returns>
        /// <exception cref="ArgumentRequiredException">The arguemnt template is required.;template</exception>
        /// <exception cref="AddFieldException">There has occured an error while adding the field. See ;InnerException</exception>
        /// <exception cref="TableAlreadyHasUserFieldException">The table already has a user field (UFx).;tableName</exception>
        /// <exception cref="AddTableFieldToViewException">Tables of view type cannot have table fields.;name</exception>
        /// <exception cref="TemplateDoesNotApplyToTableException">The template does not apply to the specified table.;templateName;tableName</exception>
        public Field Add(FieldTemplate template)
        {
            return Add(template, true);
        }

        /// <summary>
        /// Adds a field to this collection based on 
        /// the specified template.
        /// </summary>
        /// <param name="template">The template.</param>
        /// <param name="validateTable">if set to <c>true</c> validates the template with the specified table.</param>
        /// <returns>
        /// The added field.
        /// </returns>
        /// <exception cref="ArgumentRequiredException">The arguemnt template is required.;template</exception>
        /// <exception cref="AddFieldException">There has occured an error while adding the field. See ;InnerException</exception>
        /// <exception cref="TableAlreadyHasUserFieldException">The table already has a user field (UFx).;tableName</exception>
        /// <exception cref="AddTableFieldToViewException">Tables of view type cannot have table fields.;name</exception>
        /// <exception cref="TemplateDoesNotApplyToTableException">The template does not apply to the specified table.;templateName;tableName</exception>
        internal Field Add(FieldTemplate template, bool validateTable)
        {
            if (template == null)
            {
                throw new ArgumentRequiredException("template");
            }

            if (validateTable)
            {
                if (!template.AppliesToTable(Table))
                {
                    throw new TemplateDoesNotApplyToTableException(template.Name, Table.Name);
                }
            }

            var name = template.GetAttribute("name", string.Empty);

            if (!string.IsNullOrWhiteSpace(name))
            {
                if (Lookup(name) != null)
                {
                    throw new FieldNameAlreadyExistsException(name);
                }
            }

            Field field = null;

            try
            {
                field = CreateField(template.FieldType, null);
                field.ApplyTemplate(template);

                _log.InfoFormat("Added templated field. [table={0}, template={1}, type={2}]", Table.Name, template.Name, field.FieldType.Name);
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

        /// <summary>
        /// Applies the template to the table based on the fieldorder attribute
        /// and the field name property or if such a field does not exist an new 
        /// field is added to this collection with the specified template.
        /// </summary>
        /// <param name="template">The template.</param>
        /// <returns>The modfied or added field.</returns>
        /// <exception cref="AddFieldException">There has occured an error while adding the field. See ;InnerException</exception>
        /// <exception cref="TableAlreadyHasUserFieldException">The table already has a user field (UFx).;tableName</exception>
        /// <exception cref="AddTableFieldToViewException">Tables of view type cannot have table fields.;name</exception>
        /// <exception cref="ApplyTemplateFieldTypeException">The template could not be applied to the specified field due to a type mismatch.;templateName;typeName;templateTypeId;templateTypeName;fieldTypeId;fieldTypeName</exception>
        /// <exception cref="ArgumentRequiredException">The arguemnt template is required.;template</exception>
        /// <exception cref="InvalidFieldTypeException">The field type is invalid.;fieldType</exception>
        /// <exception cref="TemplateDoesNotApplyToTableException">The template does not apply to the specified table.;templateName;tableName</exception>
        public Field ApplyTemplate(FieldTemplate template)
        {
            var fieldCreated = false;
            return ApplyTemplate(template, true, out fieldCreated);
        }

        /// <summary>
        /// Applies the template.
        /// </summary>
        /// <param name="template">The template.</param>
        /// <param name="validateTable">if set to <c>true</c> validates the template with the specified table.</param>
        /// <param name="fieldCreated">if set to <c>true</c> a new field was created, <c>fals</c> otherwise.</param>
        /// <returns>The modfied or added field.</returns>
        /// <exception cref="AddFieldException">There has occured an error while adding the field. See ;InnerException</exception>
        /// <exception cref="ApplyTemplateFieldTypeException">The template could not be applied to the specified field due to a type mismatch.;templateName;typeName;templateTypeId;templateTypeName;fieldTypeId;fieldTypeName</exception>
        /// <exception cref="ArgumentRequiredException">The arguemnt template is required.;template</exception>
        /// <exception cref="InvalidFieldTypeException">The field type is invalid.;fieldType</exception>
        /// <exception cref="TableAlreadyHasUserFieldException">The table already has a user field (UFx).;tableName</exception>
        /// <exception cref="AddTableFieldToViewException">Tables of view type cannot have table fields.;name</exception>
        /// <exception cref="TemplateDoesNotApplyToTableException">The template does not apply to the specified table.;templateName;tableName</exception>
        internal Field ApplyTemplate(FieldTemplate template, bool validateTable, out bool fieldCreated)
        {
            if (template == null)
            {
                throw new ArgumentRequiredException("template");
            }

            if (validateTable)
            {
                if (!template.AppliesToTable(Table))
                {
                    throw new TemplateDoesNotApplyToTableException(template.Name, Table.Name);
                }
            }

            fieldCreated = false;

            // get field type for template
            var fieldType = Database.FieldTypes.Lookup(template.FieldType);

            // first try the template's key
            Field field = null;
            field = Lookup((Template)template);

            if (field != null)
            {
                return field;
            }

            // if we can't find the field through key, try the name
            if (!string.IsNullOrWhiteSpace(template.GetAttribute("name", string.Empty)))
            {
                field = Lookup(template.GetAttribute("name", string.Empty));

                if (field != null)
                {
                    if (!field.FieldType.Equals(fieldType))
                    {
                        throw new ApplyTemplateFieldTypeException(template.Name, field.Name, fieldType, field.FieldType);
                    }

                    field.ApplyTemplate(template);
                    _log.InfoFormat("Applied template on existing field. [table={0}, field={1}, id={2}, template={3}]", Table.Name, field.Name, field.Id.ToString(), template.Name);

                    return field;
                }
            }

            // if we can't find any field at all - add it
            fieldCreated = true;
            field = Add(template, validateTable);

            return field;
        }

        /// <summary>
        /// Applys the templates.
        /// </summary>
        /// <param name="templates">The templates.</param>
        /// <param name="validateTable">if set to <c>true</c> validates the template table.</param>
        /// <returns>The applied fields.</returns>
        /// <exception cref="ApplyTemplateException">An error has occured while applying the template. See ;Template;InnerException</exception>
        /// <exception cref="ApplyTemplateFieldTypeException">The template could not be applied to the specified field due to a type mismatch.;templateName;typeName;templateTypeId;templateTypeName;fieldTypeId;fieldTypeName</exception>
        /// <exception cref="ArgumentRequiredException">The arguemnt templates is required.;templates</exception>
        /// <exception cref="InvalidFieldTypeException">The field type is invalid.;fieldType</exception>
        /// <exception cref="AddFieldException">There has occured an error while adding the field. See ;InnerException</exception>
        /// <exception cref="TableAlreadyHasUserFieldException">The table already has a user field (UFx).;tableName</exception>
        /// <exception cref="AddTableFieldToViewException">Tables of view type cannot have table fields.;name</exception>
        /// <exception cref="TemplateDoesNotApplyToTableException">The template does not apply to the specified table.;templateName;tableName</exception>
        internal Field[] ApplyTemplates(FieldTemplate[] templates, bool validateTable)
        {
            if (templates == null)
            {
                throw new ArgumentRequiredException("templates");
            }

            // we need to keep a list with fields to rollback if
            // something goes wrong somewhere along the trail
            List<Field> applied = new List<Field>();
            List<Field> created = new List<Field>();

            try
            {
                // go through all templates...
                foreach (FieldTemplate template in templates)
                {
                    // ...and apply
                    bool fieldCreated = false;
                    Field field = ApplyTemplate(template, validateTable, out fieldCreated);
                    applied.Add(field);

                    // if it was created - add it to the create list.
                    if (fieldCreated)
                    {
                        created.Add(field);
                    }
                }
            }
            catch (Exception)
            {
                foreach (Field field in created)
                {
                    field.Delete();
                }

                throw;
            }

            return applied.ToArray();
        }

        /// <summary>
        /// Applys the field templates of the specified field package templates.
        /// </summary>
        /// <param name="packageTemplate">The package template.</param>
        /// <returns>The applied fields.</returns>
        /// <exception cref="AddFieldException">There has occured an error while adding the field. See ;InnerException</exception>
        /// <exception cref="ApplyTemplateException">An error has occured while applying the template. See ;Template;InnerException</exception>
        /// <exception cref="ApplyTemplateFieldTypeException">The template could not be applied to the specified field due to a type mismatch.;templateName;typeName;templateTypeId;templateTypeName;fieldTypeId;fieldTypeName</exception>
        /// <exception cref="ArgumentRequiredException">The arguemnt packageTemplate is required.;packageTemplate</exception>
        /// <exception cref="InvalidFieldTypeException">The field type is invalid.;fieldType</exception>
        /// <exception cref="TableAlreadyHasUserFieldException">The table already has a user field (UFx).;tableName</exception>
        /// <exception cref="AddTableFieldToViewException">Tables of view type cannot have table fields.;name</exception>
        /// <exception cref="TemplateDoesNotApplyToTableException">The template does not apply to the specified table.;templateName;tableName</exception>
        public Field[] ApplyTemplates(FieldPackageTemplate packageTemplate)
        {
            if (packageTemplate == null)
            {
                throw new ArgumentRequiredException("packageTemplate");
            }

            if (!packageTemplate.AppliesToTable(Table))
            {
                throw new TemplateDoesNotApplyToTableException(packageTemplate.Name, Table.Name);
            }

            return ApplyTemplates(packageTemplate.FieldTemplates, false);
        }

        /// <summary>
        /// Internally creates a new field.
        /// </summary>
        /// <param name="fieldType">Type of the field.</param>
        /// <param name="id">The id of the new field, or <c>null</c> to let the field choose one.</param>
        /// <returns>The created field.</returns>
        /// <exception cref="ArgumentRequiredException">The arguemnt fieldType is required.;fieldType</exception>
        /// <exception cref="TableAlreadyHasUserFieldException">The table already has a user field (UFx).;tableName</exception>
        /// <exception cref="AddTableFieldToViewException">Tables of view type cannot have table fields.;name</exception>
        /// <exception cref="InvalidFieldTypeException">The field type is invalid.;fieldType</exception>
        /// <exception cref="AddFieldException">There has occured an error while adding the field. See ;InnerException</exception>
        /// <exception cref="AddRelationFieldOnFieldsException">There has occured an error while adding the field. You can not add a relation to a field. Use Table.RelationFields instead.</exception>
        private Field CreateField(object fieldType, int? id)
        {
            if (fieldType == null || string.IsNullOrWhiteSpace(fieldType.ToString()))
            {
                throw new ArgumentRequiredException("fieldType");
            }

            var ft = Database.FieldTypes.Lookup(fieldType);

            if (ft == null || !ft.IsCreatable)
            {
                throw new InvalidFieldTypeException("null");
            }

            // Different verifications based on field type.
            switch (ft.Id)
            {
                case UserFieldTypeId:
                    {
                        Field[] fields = ToArray();
                        if (fields.Any(f => (f.FieldType.Id == UserFieldTypeId)))
                        {
                            throw new TableAlreadyHasUserFieldException(Table.Name);
                        }
                    }

                    break;
            }

            Field field = null;

            try
            {
                switch (ft.Name.ToLower())
                {
                    case "relation":
                        {
                            throw new AddRelationFieldOnFieldsException();
                        }
                    default:
                        {
                            if (id == null)
                            {
                                field = new Field(Database, this, ft);
                            }
                            else
                            {
                                field = new Field(Database, this, ft, id.Value);
                            }
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                if (field != null)
                {
                    field.Delete();
                }

                throw new AddFieldException(ex);
            }

            field.SetAttribute("idtable", Table.Id, false);
            field.SetAttribute("fieldorder", Items.Count + 1, false);

            Items.Add(field);

            return field;
        }

        /// <summary>
        /// Loads the field from the specified XML element and adds
        /// it to the field collection.
        /// </summary>
        /// <param name="element">The field XML element.</param>
        /// <returns>The created field.</returns>
        /// <exception cref="ArgumentRequiredException">The arguemnt element is required.;element</exception>
        /// <exception cref="AttributeDoesNotExistException">The attribute does not exist.;element;attribute</exception>
        /// <exception cref="AttributeException">There was a problem with the attribute.;element;attribute</exception>
        /// <exception cref="AttributeIsEmptyException">The attribute is empty.;element;attribute</exception>
        /// <exception cref="AttributeStructureInvalidException">The attribute contains invalid values.;element;attribute</exception>
        /// <exception cref="InvalidFieldTypeException">The field type is invalid.;fieldType</exception>
        protected Field LoadField(XElement element)
        {
            int index = element.GetAttributeValueInt("idfield", 0);
            if (index > 1000)
            {
                // load
                Field field = null;

                // The following detects what type of field to load
                // as this can no longer be detected with a class constant 
                // value that is static due to the directional's changing 
                // nature.
                var type = Database.FieldTypes.Lookup(element.GetAttributeValueInt("fieldtype", 0));
                if (type == null)
                {
                    throw new InvalidFieldTypeException("null");
                }

                switch (type.Name.ToLower())
                {
                    case "relation":
                        field = new RelationField(Database, this, element);
                        break;
                    default:
                        field = new Field(Database, this, element);
                        break;
                }

                return field;
            }

            return null;
        }

        /// <summary>
        /// Looks for an item in this collection with the 
        /// specified key.
        /// </summary>
        /// <param name="key">The field key.</param>
        /// <returns>The field if found, otherwise <c>null</c>.</returns>
        public override Field Lookup(string key)
        {
            return Items.SingleOrDefault(f => (string.Compare(f.Name, key, true) == 0));
        }

        /// <summary>
        /// Provides a <see cref="Field"/> from the specified <see cref="XElement"/>.
        /// </summary>
        /// <param name="element">The <see cref="XElement"/>.</param>
        /// <returns>The created <see cref="Field"/>.</returns>
        /// <remarks>Used during refreshes and conversions from simple to regular tables.</remarks>
        /// <exception cref="ArgumentRequiredException">The arguemnt element is required.;element</exception>
        /// <exception cref="AttributeDoesNotExistException">The attribute does not exist.;element;attribute</exception>
        /// <exception cref="AttributeException">There was a problem with the attribute.;element;attribute</exception>
        /// <exception cref="AttributeIsEmptyException">The attribute is empty.;element;attribute</exception>
        /// <exception cref="AttributeStructureInvalidException">The attribute contains invalid values.;element;attribute</exception>
        /// <exception cref="InvalidFieldTypeException">The field type is invalid.;fieldType</exception>
        protected override Field ProvideItemFromElement(XElement element)
        {
            int index = element.GetAttributeValueInt("idfield", 0);
            if (index > 1000)
            {
                Field field = Lookup(element.GetAttributeValueInt("idfield", 0));
                if (field != null)
                {
                    var type = Database.FieldTypes.Lookup(element.GetAttributeValueInt("fieldtype", 0));
                    if (field.MetadataKey.Equals(new AttributeMetadataKey("field", type)))
                    {
                        field.Refresh(element);
                    }
                    else
                    {
                        field = null;
                    }
                }

                if (field == null)
                {
                    field = LoadField(element);
                }

                return field;
            }

            return null;
        }

        /// <summary>
        /// Refreshes the collection.
        /// </summary>
        public override void Refresh()
        {
            if (ParentElement != null)
            {
                base.Refresh(ParentElement.Elements("field"));
            }
            else
            {
                Items.Clear();
            }
        }

        /// <summary>
        /// Refreshes the collection.
        /// </summary>
        /// <param name="parentElement">The parent element.</param>
        internal void Refresh(XElement parentElement)
        {
            if (parentElement == null)
            {
                throw new ArgumentException("parentElement must be specified.");
            }

            ParentElement = parentElement;

            Refresh();
        }

        /// <summary>
        /// Converts the collection to a simple <see cref="SimpleItemCollection{Field}"/>.
        /// </summary>
        /// <returns>The simple field collection.</returns>
        internal SimpleItemCollection<Simple.Field> ToSimple()
        {
            Simple.SimpleItemCollection<Simple.Field> simpleFields = new SimpleItemCollection<Simple.Field>();

            foreach (Field field in ToArray())
            {
                simpleFields.Add(field.ToSimple() as Simple.Field);
            }

            return simpleFields;
        }
    }
}
