/*
 * Represents a table column as an attributed item whose available attributes come from a metadata
 * key built from "field" and its field type. New fields get a fresh id from IdProvider and the
 * state New, while fields read from XML take their id from the idfield attribute and start as
 * Undefined. When changes are written, the batch and finalize overrides add the field type, field
 * id and table id that the XML needs, and wrap updates of existing fields in a table element.
 * Checks on the name and display name, and validation of the whole field, are handed to
 * FieldValidation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Nordalix.Database.Administration.Core;
using Nordalix.Database.Administration.Core.Meta;
using Nordalix.Database.Administration.Core.Templates;
using Nordalix.Database.Administration.Core.Utils;
using Nordalix.Database.Administration.Full.Meta;
using Nordalix.Database.Administration.Full.Interfaces;
using ISimpleConverter = Nordalix.Database.Administration.Full.Interfaces.ISimpleConverter;
namespace Nordalix.Database.Administration.Full
{
	public class Field : AttributedItem, global::Nordalix.Database.Administration.Full.Interfaces.ISimpleConverter
	{
		public LocaleString DisplayName
		{
			get
			{
				return GetAttribute("localname", null) as LocaleString;
			}
		}
		public FieldCollection Fields
		{
			get;
			private set;
		}
		public int FieldOrder
		{
			get
			{
				return GetAttribute("fieldorder", 1);
			}
			set
			{
				SetAttribute("fieldorder", value);
			}
		}
		public FieldType FieldType
		{
			get
			{
				// The type is looked up from the stored fieldtype id on every read rather than
				// kept.
				return base.Database.FieldTypes.Lookup(GetAttribute("fieldtype", 1));
			}
		}
		public AttributeMetadataOption Label
		{
			get
			{
				return GetAttribute("label", null) as AttributeMetadataOption;
			}
			set
			{
				SetAttribute("label", value);
			}
		}
		public string Name
		{
			get
			{
				return GetAttribute("name");
			}
			set
			{
				SetAttribute("name", value);
			}
		}
		public override string Owner
		{
			get
			{
				return "field";
			}
		}
		public Policy Policy
		{
			get
			{
				return GetAttribute("idpolicy", null) as Policy;
			}
			set
			{
				SetAttribute("idpolicy", value);
			}
		}
		public Table Table
		{
			get
			{
				// Reads through the owning collection, which every constructor requires to be
				// non-null.
				return Fields.Table;
			}
		}
		public override XElement Xml
		{
			get
			{
				// The category's locale strings are appended as child elements only when
				// idcategory is an AttributeCategory with a non-empty text form whose value is a
				// Category.
				XElement xml = base.Xml;
				AttributeCategory attributeCategory = Attribute("idcategory") as AttributeCategory;
				if (attributeCategory != null && !string.IsNullOrEmpty(attributeCategory.ToString()))
				{
					Category category = attributeCategory.Value as Category;
					if (category != null)
					{
						foreach (LocaleString current in category.LocaleStrings)
						{
							xml.Add(current.Xml);
						}
					}
				}
				return xml;
			}
		}
		protected Field(Database database, FieldCollection fields, string type) : this(database, fields, type, IdProvider.GetNextId())
		{
		}
		protected Field(Database database, FieldCollection fields, string type, int idnew) : base(database, fields)
		{
			if (fields == null)
			{
				throw new ArgumentException("fields must be specifed.");
			}
			// The type is given by name here and must resolve to a known field type, otherwise the
			// constructor throws.
			FieldType fieldType = database.FieldTypes.Lookup(type);
			if (fieldType == null)
			{
				throw new ArgumentException("The specified file type is invalid.");
			}
			this.Fields = fields;
			base.MetadataKey = new AttributeMetadataKey("field", fieldType);
			base.Id = idnew;
			base.State = ItemState.New;
		}
		internal Field(Database database, FieldCollection fields, FieldType type) : this(database, fields, type, IdProvider.GetNextId())
		{
		}
		internal Field(Database database, FieldCollection fields, FieldType type, int idnew) : base(database, fields)
		{
			if (fields == null)
			{
				throw new ArgumentException("fields must be specifed.");
			}
			this.Fields = fields;
			base.MetadataKey = new AttributeMetadataKey("field", type);
			base.Id = idnew;
			base.State = ItemState.New;
		}
		internal Field(Database database, FieldCollection fields, XElement element) : base(database, fields)
		{
			if (fields == null)
			{
				throw new ArgumentException("fields must be specifed.");
			}
			if (element == null)
			{
				throw new ArgumentException("element must be specifed.");
			}
			// The element's fieldtype attribute selects the metadata and its idfield attribute
			// becomes the id. The state Undefined separates a field built from an element from one
			// being created.
			base.MetadataKey = new AttributeMetadataKey("field", base.Database.FieldTypes.Lookup(element.GetAttributeValueInt("fieldtype", 0)));
			base.OwnerElement = element;
			this.Fields = fields;
			base.Id = element.GetAttributeValueInt("idfield", 0);
			base.State = ItemState.Undefined;
		}
		protected override bool AddBatchAttributeUpdate(XElement element, Core.Attribute attribute)
		{
			// A non-nullable idcategory with no raw value gets a newly issued id and returns true
			// at once, skipping the base method.
			if (attribute.Metadata.IsCategory)
			{
				if (string.Compare(attribute.Metadata.Name, "idcategory", false) == 0 && attribute._value == null && !attribute.Metadata.IsNullable)
				{
					element.Add(new XAttribute(attribute.Metadata.Name, IdProvider.GetNextId()));
					return true;
				}
			}
			else if (attribute.Metadata.IsLocaleString && string.Compare(attribute.Metadata.Name, "defaultvalue", false) == 0)
			{
				// The defaultvalue locale string is written as its Id, or as an empty string when
				// it is absent and nullable. The attribute is then still passed to the base
				// method.
				if (attribute.Value != null)
				{
					element.Add(new XAttribute(attribute.Metadata.Name, (attribute.Value as ILocaleString).Id.ToString()));
				}
				else if (attribute.Metadata.IsNullable)
				{
					element.Add(new XAttribute(attribute.Metadata.Name, string.Empty));
				}
			}
			return base.AddBatchAttributeUpdate(element, attribute);
		}
		internal override void ApplyTemplate(Template template)
		{
			// Checks run in this order: a template is given, it is a FieldTemplate, its field type
			// exists and can be created, and that type equals this field's own type. Only then is
			// the template attached.
			if (template == null)
			{
				throw new ArgumentRequiredException("template");
			}
			FieldTemplate fieldTemplate = template as FieldTemplate;
			if (fieldTemplate == null)
			{
				throw new InvalidTemplateTypeException(template, typeof(FieldTemplate));
			}
			FieldType fieldType = base.Database.FieldTypes.Lookup(fieldTemplate.FieldType);
			if (fieldType == null || !fieldType.IsCreatable)
			{
				throw new InvalidFieldTypeException("null");
			}
			if (!this.FieldType.Equals(fieldType))
			{
				throw new ApplyTemplateFieldTypeException(template.Name, this.Name, fieldType, this.FieldType);
			}
			base.AttachTemplate(fieldTemplate);
		}
		public override Template DetachTemplate()
		{
			// When the detached template belongs to the field templates of the table's template,
			// the table's template is detached as well. This way the table no longer holds a
			// template that one of its fields has left.
			FieldTemplate fieldTemplate = base.DetachTemplate() as FieldTemplate;
			if (fieldTemplate != null)
			{
				TableTemplate tableTemplate = this.Table.Template as TableTemplate;
				if (tableTemplate != null && tableTemplate.FieldTemplates.Contains(fieldTemplate))
				{
					this.Table.DetachTemplate();
				}
			}
			return fieldTemplate;
		}
		protected override bool FinalizeLoadedAttribute(Attribute attribute)
		{
			bool flag = base.FinalizeLoadedAttribute(attribute);
			// Acts only when the base accepts the attribute. idtable is overwritten with the
			// owning table's id, and query attributes are bound to that table. This name compare
			// ignores case, unlike those in AddBatchAttributeUpdate.
			if (flag)
			{
				if (string.Compare(attribute.Metadata.Name, "idtable", true) == 0)
				{
					attribute.SetValue(this.Table.Id, false);
				}
				else
				{
					if (attribute is AttributeQuery)
					{
						((AttributeQuery)attribute).Table = this.Table;
					}
				}
			}
			return flag;
		}
		protected override bool FinalizeNewXml(XElement element)
		{
			bool flag = base.FinalizeNewXml(element);
			// New-item XML that the base accepts gets fieldtype from the current type when the
			// base did not write it.
			if (flag && element.Attribute("fieldtype") == null)
			{
				element.Add(new XAttribute("fieldtype", this.FieldType.Id));
			}
			return flag;
		}
		protected override bool FinalizeUpdateXml(XElement element)
		{
			// An element with no attributes and no child elements returns false. Otherwise idfield
			// and idtable are added as keys when they are missing, without calling the base
			// method.
			if (element.Attributes().Count<XAttribute>() == 0 && element.Elements().Count<XElement>() == 0)
			{
				return false;
			}
			if (element.Attribute("idfield") == null)
			{
				element.Add(new XAttribute("idfield", base.Id));
			}
			if (element.Attribute("idtable") == null)
			{
				element.Add(new XAttribute("idtable", this.Table.Id));
			}
			return true;
		}
		protected override XElement GetBatchXml(List<XElement> batch)
		{
			XElement xElement = base.GetBatchXml(batch);
			// For a field that is not new, the base element becomes the only child of a new table
			// element. New fields and a null result pass through unchanged.
			if (base.State != ItemState.New)
			{
				if (xElement != null)
				{
					return new XElement("table", new object[]
					{
						xElement
					});
				}
			}
			return xElement;
		}
		public virtual SimpleItem ToSimple()
		{
			return new global::Nordalix.Database.Administration.Simple.Field(base.Id, this.FieldType, ToSimpleAttributes(), base.Template);
		}
		public override void Validate()
		{
			base.Validate();
			FieldValidation fieldValidation = new FieldValidation(this);
			fieldValidation.Validate();
		}
		internal override void ValidateAttribute(string name, object value, bool changing)
		{
			base.ValidateAttribute(name, value, changing);
			// After the base checks, only localname and name get extra checks; all other names
			// return here.
			string a;
			if ((a = name.ToLower()) != null)
			{
				if (!(a == "localname"))
				{
					if (!(a == "name"))
					{
						return;
					}
				}
				else
				{
					// While not changing, the display name must be a LocaleString. During a change
					// this check is skipped.
					if (!changing && !(value is LocaleString))
					{
						throw new FieldDisplayNameIsNullException();
					}
					return;
				}
				// Reached only for name. A null value is checked as an empty string.
				FieldValidation fieldValidation = new FieldValidation(this);
				fieldValidation.ValidateName((value != null) ? value.ToString() : string.Empty);
			}
		}
		internal override void ValidateChildAttribute(string name, string childName, object value, bool changing)
		{
			base.ValidateChildAttribute(name, childName, value, changing);
			string a;
			if ((a = name.ToLower()) == null)
			{
				return;
			}
			if (a != "localname")
			{
				return;
			}
			// Only localname children whose child name resolves to a language are validated.
			// Unknown child names are skipped without error.
			global::Nordalix.Database.Administration.Core.Language language = base.Database.Languages.Lookup(childName);
			if (language == null)
			{
				return;
			}
			FieldValidation fieldValidation = new FieldValidation(this);
			fieldValidation.ValidateDisplayName(language, (value != null) ? value.ToString() : string.Empty);
		}
	}
}
