/*
 * Represents a category, built either as a new item with a fresh id or from an XML element whose
 * idcategory attribute supplies the id. Its locale strings are created lazily and follow the
 * category through template application, batch collection, deletion, template detaching and
 * refresh. ToSimple copies the id, attributes, template and shared flag into the simple model.
 */
using System;
using System.Linq;
using Nordalix.Database.Administration.Core;
using Nordalix.Database.Administration.Core.Templates;
using Nordalix.Database.Administration.Full.Interfaces;
using System.Xml.Linq;
using Nordalix.Database.Administration.Core.Utils;

namespace Nordalix.Database.Administration.Full
{
	public class Category: AttributedItem, ISimpleConverter
	{
		#region Constructor

		internal Category(Database database, CategoryCollection categories): this(database, categories, IdProvider.GetNextId())
		{}

		internal Category(Database database, CategoryCollection categories, int idnew): base(database, categories)
		{
			if (categories == null) 
				throw new ArgumentException("categories must be specified.");

			Categories = categories;
			Id = idnew;
			State = ItemState.New;
		}

		internal Category(Database database, CategoryCollection categories, XElement element): base(database, categories)
		{
			if (categories == null) 
				throw new ArgumentException("categories must be specified.");
			if (element == null) 
				throw new ArgumentException("element must be specified.");

			OwnerElement = element;
			Categories = categories;
			Id = element.GetAttributeValueInt("idcategory");
			// A category loaded from XML starts Undefined rather than New.
			State = ItemState.Undefined;
		}

		#endregion Constructors

		#region Public properties

		public CategoryCollection Categories { get; private set; }
		
		public bool IsShared
		{
			get 
			{
				// Only ids below zero or above 1000 are checked. Such a category counts as shared
				// when more than one field in the database's tables has it as idcategory, so a
				// single using field gives false.
				if (Id < 0 || Id > 1000)
				{
					var fields = this.Database.Tables.Fields
						.Where(f => f.GetAttribute("idcategory", 0) == this.Id)
						.ToArray();
					return fields != null && fields.Length > 1;
				}
				return false;
			}
		}
		private LocaleStringCollection _localeStrings;

        public LocaleStringCollection LocaleStrings
        {
            get
            {
                if (_localeStrings == null)
                {
                    // With an owner element the strings are built from it; otherwise the
                    // collection is built without XML.
                    if (OwnerElement != null)
                    {
                        _localeStrings = new LocaleStringCollection(Database, this, OwnerElement);
                    }
                    else
                    {
                        _localeStrings = new LocaleStringCollection(Database, this);
                    }
                }
                return _localeStrings;
            }
        }

		public string Name { get; set; }

		public override XElement Xml
		{
			get
			{
				XElement element = base.Xml;
				// Locale strings are appended to the base XML only when there is at least one.
				if (element != null && LocaleStrings.Count > 0)
				{
					element.Add(LocaleStrings.Xml);
				}
				return element;
			}
		}

		#endregion Public properties

		#region Administration commands

		internal override void ApplyTemplate(Core.Templates.Template template)
		{
			if (template == null) 
				throw new ArgumentRequiredException("template");
			CategoryTemplate categoryTemplate = template as CategoryTemplate;
			if (categoryTemplate == null) 
				throw new InvalidTemplateTypeException(template, typeof(CategoryTemplate));

			AttachTemplate(categoryTemplate);
			LocaleStrings.ApplyTemplates(categoryTemplate.StringTemplates);
		}

        public override void CollectBatchItems(Batch batch)
        {
            base.CollectBatchItems(batch);

            // Strings of a deleted category are not added to the batch.
            if (State != ItemState.Deleted)
            {
                LocaleStrings.CollectBatchItems(batch);
            }
        }

		public override void Delete()
		{
			base.Delete();
			// Strings are deleted with the category only when its id is negative. They are copied
			// into an array before each one is deleted.
			if (Id < 0)
			{
				LocaleStrings.ToArray().ToList().ForEach(s => s.Delete());
			}
		}

		public override Core.Templates.Template DetachTemplate()
		{
			CategoryTemplate template = Template as CategoryTemplate;
			// A shared category keeps its template. Otherwise each locale string linked to one of
			// the template's string templates is detached as well. The template is returned in
			// both cases.
			if (template != null && !IsShared)
			{
				base.DetachTemplate();
				foreach (StringTemplate stringTemplate in template.StringTemplates)
				{
					LocaleString localeString = LocaleStrings.ToArray().FirstOrDefault(s => stringTemplate.Equals(s.Template));
					if (localeString != null)
					{
						localeString.DetachTemplate();
					}
				}
			}
			return template;
		}

		#endregion Administration commands

		#region Refreshing

		internal override void Refresh(XElement ownerElement)
		{
			base.Refresh(ownerElement);
			// A string collection that was never built is skipped here, since it is created on
			// first access.
			if (this._localeStrings != null)
			{
				this._localeStrings.Refresh(ownerElement);
			}
		}

		#endregion Refreshing

		#region Conversion

		public SimpleItem ToSimple()
		{
			return new Simple.Category(Id, ToSimpleAttributes(), Template)
			           	{
			           		IsShared = IsShared
			           	};
		}

		#endregion Conversion
	}
}
