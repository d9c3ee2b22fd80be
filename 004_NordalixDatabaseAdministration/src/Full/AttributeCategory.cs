/*
 * Holds an attribute whose value is a category from the database's category collection. The
 * constructor resolves a numeric id from XML, the getter adds a new category on first read when
 * none is set, and the setter accepts only values that resolve to an existing category.
 * ApplyTemplate reuses an existing shared category when it can and otherwise applies the template
 * to the held category; Delete, DetachTemplate and ToSimple pass their work on to it.
 */
using Nordalix.Database.Administration.Core;
using Nordalix.Database.Administration.Core.Templates;
using System;
using System.Xml.Linq;

namespace Nordalix.Database.Administration.Full
{
	/// <summary>
	/// Represents a category type attribute.
	/// </summary>
	public class AttributeCategory : Attribute
	{
		#region Constructors
		internal AttributeCategory(AttributedItem owner, AttributeMetadata metadata, XAttribute value)
			: base(owner, metadata)
		{
			if (value != null && value.Value != null)
			{
				// NOTE: We cannot assert if the category ID exists, since could be a category that needs to be created.

				int categoryId = 0;
				// Text that is not an integer leaves _value null; an integer is looked up as
				// given, and as the note says the lookup may find nothing.
				if (int.TryParse(value.Value, out categoryId))
					_value = this.Database.Categories.Lookup(categoryId);
			}
		}
		#endregion

		//========================================================================================
		#region Properties
		/// <summary>
		/// Gets or sets the value for this attribute.
		/// </summary>
		/// <exception cref="System.ArgumentException">Thrown if the provided value is not a valid <see cref="Category"/>.</exception>
		public override object Value
		{
			get
			{
				// Unlike the locale-string attribute, any unset value makes the first read add a
				// new category and mark the attribute dirty.
				if (_value == null)
				{
					_value = this.Database.Categories.Add();
					IsDirty = true;
				}

				return _value;
			}
			set
			{
				ValidateBeforeChange(value);

				Category newValue = null;

				if (value != null)
				{
					newValue = this.Database.Categories.Lookup(value);
					if (newValue == null)
						throw new ArgumentException("value must be an existing category.");
				}

				// The value is assigned and marked dirty only on a real change; null to null and
				// equal categories do nothing.
				if (_value != null || newValue != null)
				{
					if (_value == null || _value.Equals(newValue) == false)
					{
						_value = newValue;
						IsDirty = true;
					}
				}
			}
		}
		#endregion

		//========================================================================================
		#region Methods
		internal override void ApplyTemplate(TemplateAttribute template)
		{
			if (template == null)
				throw new ArgumentRequiredException("template");
			if ((template is TemplateAttributeCategory) == false)
				throw new TemplateTypeIsNotSupportedException(template.GetType());

			CategoryTemplate categoryTemplate = ((TemplateAttributeCategory)template).Template;

			Category category = null;
			// For a shared template, a matching existing category is assigned directly without
			// marking the attribute dirty. If none is found, or the template is not shared, the
			// template is applied to Value, which may first create a category.
			if (categoryTemplate.IsShared)
			{
				category = Database.Categories.Lookup(categoryTemplate);
				if (category != null)
				{
					// NOTE: This should always work since the template is shared.
					_value = category;
				}
			}
			if (category == null)
			{
				category = Value as Category;
				if (category != null)
					category.ApplyTemplate(categoryTemplate);
			}
		}

		internal override void Delete()
		{
			Category category = (this._value as Category);
			// Nothing is deleted when the owning item's Owner equals the text string; otherwise
			// only a category with a negative id that is not shared is deleted.
			if ((this.AttributedItem != null) && !this.AttributedItem.Owner.Equals("string"))
			{
				if (((category != null) && (category.Id < 0)) && !category.IsShared)
					category.Delete();
			}
		}

		internal override void DetachTemplate()
		{
			Category category = _value as Category;
			if (category != null && category.IsShared == false)
				category.DetachTemplate();
		}

		internal override Core.Attribute ToSimple()
		{
			Simple.Category category = null;

			Category fullCategory = Value as Category;
			if (fullCategory != null)
			{
				category = fullCategory.ToSimple() as Simple.Category;
				// A new owning item marks the simple category New as well.
				if (this.AttributedItem.State == ItemState.New)
				{
					category.State = ItemState.New;
				}
			}

			return new Simple.AttributeCategory(Metadata, category);
		}

		/// <summary>
		/// Returns a string that represents the current attribute.
		/// </summary>
		/// <returns>A string.</returns>
		public override string ToString()
		{
			// An unset value prints the metadata default; otherwise the category id is printed.
			if (_value == null)
				return Metadata.DefaultValueToString();
			else
				return (_value as Category).Id.ToString();
		}
		#endregion
	}
}
