/*
 * Editable table item for the full schema model: its attributes are read and written by name
 * through AttributedItem, its fields live in a FieldCollection created on first use, and its XML
 * adds eight hidden system fields ahead of the user fields. A table is either new, with an id from
 * IdProvider and state New, or loaded from an XML element whose idtable gives the id and whose
 * content later feeds the fields. Templates, batches, refresh and deletion are passed on to the
 * fields, and name and display name changes are checked through TableValidation.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Nordalix.Database.Administration.Core.Utils;
using SimpleItem = Nordalix.Database.Administration.Core.SimpleItem;

namespace Nordalix.Database.Administration.Full
{

	/// <summary>
	/// Represents a table.
	/// </summary>
	public class Table
		: AttributedItem, Interfaces.ISimpleConverter
	{
		/// <summary>
		/// Built lazily by Fields and null until first read, which Refresh relies on to skip fields
		/// that were never loaded.
		/// </summary>
		private FieldCollection _fields;

		internal Table(Database database, TableCollection tables)
			: this(database, tables, IdProvider.GetNextId())
		{
		}

		internal Table(Database database, TableCollection tables, int idnew)
			: base(database, tables)
		{
			#region Preconditions

			if (tables == null)
				throw new ArgumentException("tables must be specified.");

			#endregion

			#region Initialize

			this.Tables = tables;
			this.Id = idnew;
			this.State = Core.ItemState.New;

			#endregion
		}

		/// <summary>
		/// A missing idtable attribute gives id 0; the element is kept as OwnerElement so that
		/// Fields can parse the table's fields from it later.
		/// </summary>
		internal Table(Database database, TableCollection tables, XElement element)
			: base(database, tables)
		{
			#region Preconditions

			if (tables == null)
				throw new ArgumentException("tables must be specified.");
			if (element == null)
				throw new ArgumentException("element must be specified.");

			#endregion

			#region Initialize

			this.OwnerElement = element;
			this.Tables = tables;
			this.Id = element.GetAttributeValueInt("idtable", 0);
			this.State = Core.ItemState.Undefined;

			#endregion
		}

		#region Properties (attributes)

		/// <summary>
		/// Gets the table descriptive.
		/// </summary>
		public LocaleString Descriptive
		{
			get
			{
				// The as cast returns null when the attribute holds anything other than a
				// LocaleString.
				return this.GetAttribute("descriptive", (object)null) as LocaleString;
			}
		}

		/// <summary>
		/// Gets the table display name.
		/// </summary>
		public LocaleString DisplayName
		{
			get
			{
				return this.GetAttribute("localname", (object)null) as LocaleString;
			}
		}

		/// <summary>
		/// Gets the table display name (in plural form).
		/// </summary>
		public LocaleString DisplayNamePlural
		{
			get
			{
				return this.GetAttribute("localnameplural", (object)null) as LocaleString;
			}
		}

		/// <summary>
		/// Gets whether this table is synchronizable.
		/// </summary>
		public bool IsSynchronizable
		{
			get
			{
				return this.GetAttribute("issynchronizable", true);
			}
		}

		/// <summary>
		/// Gets or sets a 'use label' option for this table.
		/// </summary>
		public Core.AttributeMetadataOption Label
		{
			get { return this.GetAttribute("label", (object)null) as Core.AttributeMetadataOption; }
			set { this.SetAttribute("label", value); }
		}

		/// <summary>
		/// Gets or sets whether to log all changes.
		/// </summary>
		public bool LogAllChanges
		{
			get { return this.GetAttribute("log", false); }
			set { this.SetAttribute("log", value); }
		}

		/// <summary>
		/// Gets or sets the name of the table.
		/// </summary>
		public string Name
		{
			get { return this.GetAttribute("name"); }
			set { this.SetAttribute("name", value); }
		}

		/// <summary>
		/// Gets or sets the security policy of the table.
		/// </summary>
		public Policy Policy
		{
			get { return this.GetAttribute("idpolicy", (object)null) as Policy; }
			set { this.SetAttribute("idpolicy", value); }
		}

		/// <summary>
		/// Gets or sets a tab order for the table.
		/// </summary>
		public int TableOrder
		{
			get { return this.GetAttribute("tableorder", 999); }
			set { this.SetAttribute("tableorder", value); }
		}

		/// <summary>
		/// Gets or sets whether this table is accessible through the Web Services.
		/// </summary>
		public bool WebServiceAccess
		{
			get { return this.GetAttribute("wsaccess", false); }
			set { this.SetAttribute("wsaccess", value); }
		}

		#endregion

		#region Properties (operational)

		/// <summary>
		/// Gets a collection of fields that belogs to this
		/// table.
		/// </summary>
		public FieldCollection Fields
		{
			get
			{
				// Created once and cached: a table loaded from XML reads its fields from
				// OwnerElement, and a new table starts with an empty collection.
				if (_fields == null)
				{
					if (this.OwnerElement != null)
					{
						_fields = new FieldCollection(
							this.Database, this, this.OwnerElement);
					}
					else
					{
						_fields = new FieldCollection(this.Database, this);
					}
				}
				return _fields;
			}
		}

		/// <summary>
		/// Gets the Tables corresponding to this instance.
		/// </summary>
		public TableCollection Tables
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the Xml associated with this object. (Override).
		/// </summary>
		public override XElement Xml
		{
			get
			{
				XElement xml = base.Xml;

				// A table with no fields gets neither the system fields nor any field XML, only
				// the base attributes.
				if (xml != null)
				{
					if (this.Fields.Count > 0)
					{
						// Adding hard-coded system fields.
						xml.Add(
							this.CreateSystemFieldXml(
							string.Format("id{0}", Name),
							1,
							3, 0, string.Empty));

						xml.Add(this.CreateSystemFieldXml(
							"status", 2,
							3, 0, string.Empty));

						xml.Add(this.CreateSystemFieldXml(
							"createduser", 3,
							3, 0, string.Empty));

						xml.Add(this.CreateSystemFieldXml(
							"createdtime", 4,
							7, 0, string.Empty));

						xml.Add(this.CreateSystemFieldXml(
							"timestamp", 5,
							3, 0, string.Empty));

						xml.Add(this.CreateSystemFieldXml(
							"descriptive", 6,
							3, 256, "''"));

						xml.Add(this.CreateSystemFieldXml(
							"updateduser", 7,
							3, 0, string.Empty));

						xml.Add(this.CreateSystemFieldXml(
							"sys__access", 8,
							3, 256, "''"));

						xml.Add(this.Fields.Xml);
					}
				}

				return xml;
			}
		}

		#endregion

		/// <summary>
		/// Only a TableTemplate is accepted; it is attached to the table first, and its field
		/// templates are then applied to the fields.
		/// </summary>
		internal override void ApplyTemplate(Core.Templates.Template template)
		{
			#region Preconditions

			if (template == null)
				throw new Core.ArgumentRequiredException("template");

			Core.Templates.TableTemplate tableTemplate = template as Core.Templates.TableTemplate;

			if (tableTemplate == null)
				throw new Core.InvalidTemplateTypeException(template, typeof(Core.Templates.TableTemplate));

			#endregion

			base.AttachTemplate(tableTemplate);

			this.Fields.ApplyTemplates(tableTemplate.FieldTemplates, false);
		}

		public override void CollectBatchItems(Batch batch)
		{
			base.CollectBatchItems(batch);
			// A deleted table adds only its own batch item, not those of its fields.
			if (State != Core.ItemState.Deleted)
			{
				Fields.CollectBatchItems(batch);
			}
		}

		private XElement CreateSystemFieldXml(string name, int localname, int datatype, int length, string sql)
		{
			// LINQ to XML skips null content, so the length and sql attributes appear only when
			// length is positive and sql is non-empty; every system field is written with
			// fieldtype 255 and invisible 1.
			XElement element = new XElement("field",
				new XAttribute("idtable", this.Id),
				new XAttribute("fieldtype", "255"),
				new XAttribute("name", name),
				new XAttribute("localname", localname),
				new XAttribute("datatype", datatype),
				length > 0 ? new XAttribute("length", length) : null,
				!string.IsNullOrEmpty(sql) ? new XAttribute("sql", sql) : null,
				new XAttribute("fieldorder", -localname),
				new XAttribute("invisible", 1)
			);
			return element;
		}

		/// <summary>
		/// Shortcut for setting <see cref="State"/> to 'ItemState.Deleted'.
		/// </summary>
		public override void Delete()
		{
			base.Delete();

			// After the base deletion, a negative Id also deletes every field; the fields are
			// first copied to an array, so deleting them cannot disturb the enumeration.
			if (this.Id < 0)
			{
				// Table is temporary.
				this.Fields.ToArray().ToList().ForEach((f) => f.Delete());
			}
		}

		public override Core.Templates.Template DetachTemplate()
		{
			// If the detached template is not a TableTemplate, the as cast yields null and no
			// field is touched.
			Core.Templates.TableTemplate template = base.DetachTemplate() as Core.Templates.TableTemplate;

			if (template != null)
			{
				foreach (Core.Templates.FieldTemplate fieldTemplate in template.FieldTemplates)
				{
					// Each field template is matched to the field whose Template equals it;
					// templates with no matching field are skipped.
					Field field = (from f in this.Fields.ToArray()
								   where fieldTemplate.Equals(f.Template)
								   select f).FirstOrDefault();

					if (field != null)
						field.DetachTemplate();
				}
			}

			return template;
		}

		protected override bool FinalizeLoadedAttribute(Attribute attribute)
		{
			bool isFinalized = base.FinalizeLoadedAttribute(attribute);
			// Query attributes that finished loading are given a reference back to this table.
			if (isFinalized && attribute is AttributeQuery)
			{
				((AttributeQuery)attribute).Table = this;
			}
			return isFinalized;
		}

		internal override void Refresh(XElement ownerElement)
		{
			base.Refresh(ownerElement);
			// Fields not yet created are left alone, since Fields builds them from OwnerElement on
			// first read; existing ones are refreshed from OwnerElement as it stands after
			// base.Refresh.
			if (this._fields != null)
			{
				this._fields.Refresh(this.OwnerElement);
			}
		}

		/// <summary>
		/// Creates a corresponding simple item instance.
		/// </summary>
		public SimpleItem ToSimple()
		{
			return new Simple.Table(this.Id, base.ToSimpleAttributes(), base.Template);
		}

		/// <summary>
		/// Executes validation against the underlying data in this instance. Throws an exception for every invalid business rule.
		/// </summary>
		public override void Validate()
		{
			// Base rules run first, and TableValidation then checks this table's own rules.
			base.Validate();

			TableValidation validation = new TableValidation(this);
			validation.Validate();
		}

		internal override void ValidateAttribute(string name, object value, bool changing)
		{
			base.ValidateAttribute(name, value, changing);

			switch (name.ToLower())
			{
				case "localname":
					// While an attribute is changing, localname may hold any value; otherwise it
					// must be a LocaleString.
					if (!changing && !(value is LocaleString))
						throw new Core.TableDisplayNameIsNullException();
					break;
				case "name":
					TableValidation validation = new TableValidation(this);
					// A null name is checked as the empty string.
					validation.ValidateName(value != null ? value.ToString() : string.Empty);
					break;
			}
		}

		internal override void ValidateChildAttribute(string name, string childName, object value, bool changing)
		{
			base.ValidateChildAttribute(name, childName, value, changing);

			switch (name.ToLower())
			{
				case "localname":
					// childName is looked up as a language, and a name with no matching language
					// skips the display name check.
					Core.Language culture = this.Database.Languages.Lookup(childName);
					if (culture != null)
					{
						TableValidation validation = new TableValidation(this);

						validation.ValidateDisplayName(culture, value != null ? value.ToString() : string.Empty);
					}
					break;
			}
		}

	}

}
