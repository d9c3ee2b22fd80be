/*
 * Builds and holds the named templates read from a template-structure XML element, and writes them
 * back out. The constructor turns each child element into a template through GetTemplate and
 * registers it through AddTemplate, which requires non-blank names that are unique ignoring case.
 * A 'nameref' attribute makes GetTemplate return a template already registered instead of building
 * one, so a referenced template must come earlier in the XML. The collection passes itself to
 * every template it creates, and the Xml property writes templates in list order, which keeps that
 * order for a later parse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;

using Nordalix.Database.Administration.Core.Utils;

namespace Nordalix.Database.Administration.Core.Templates
{
	/// <summary>
	/// IsReference makes the serializer keep object identity, so several references to this
	/// collection deserialize to one instance.
	/// </summary>
	[DataContract(IsReference = true)]
	public class TemplateCollection
	{
		[DataMember]
		internal List<Template> _items = new List<Template>();

		internal TemplateCollection(XElement structure)
		{
			// A null structure gives an empty collection.
			if (structure != null)
			{
				Template template;
				foreach (var element in structure.Elements())
				{
					template = GetTemplate(element);
					if (template != null)
					{
						// A top-level element that carries nameref returns a template already in
						// the list, so AddTemplate then throws TemplateAlreadyExistsException for
						// it.
						AddTemplate(template);
					}
				}
			}
		}

		public int Count
		{
			get { return _items.Count; }
		}

		public XElement Xml
		{
			get
			{
				var element = new XElement("databasetemplatestructure");
				_items.ForEach(t => element.Add(t.Xml));
				return element;
			}
		}

		public List<Template>.Enumerator GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		private void AddTemplate(Template template)
		{
			if (template == null)
			{
				throw new ArgumentRequiredException("template");
			}

			if (string.IsNullOrWhiteSpace(template.Name))
			{
				throw new TemplateNameIsNullException();
			}

			// Uniqueness goes through Lookup, so 'Name' and 'NAME' collide under the
			// current-culture case-insensitive comparison.
			if (Lookup(template.Name) != null)
			{
				throw new TemplateAlreadyExistsException(template.Name);
			}

			_items.Add(template);
		}

		internal Template GetTemplate(XElement element)
		{
			if (element == null)
			{
				throw new ArgumentRequiredException("element");
			}

			// A nameref takes precedence over the element name; an unknown name throws rather than
			// returning null.
			var name = element.GetAttributeValueString("nameref");
			if (!string.IsNullOrWhiteSpace(name))
			{
				var template = Lookup(name);
				if (template == null)
				{
					throw new TemplateDoesNotExistException(name);
				}

				return template;
			}

			switch (element.Name.ToString())
			{
				case "category":
					return new CategoryTemplate(this, element);
				case "field":
					return new FieldTemplate(this, element);
				case "relation":
					return new RelationTemplate(this, element);
				case "string":
					return new StringTemplate(this, element);
				case "table":
					return new TableTemplate(this, element);
				case "package":
					var templates = element.Element("templates");
					if (templates == null)
						throw new InvalidTemplateXmlException("A package template must specify an element named 'templates'.");

					// Every child of 'templates' must be a 'field' element, and an empty
					// 'templates' element passes because both counts are zero. Example: two field
					// children and one table child give 2 against 3 and throw.
					if (templates.Elements("field").Count() != templates.Elements().Count())
						throw new PackageTemplateNotSupportedException("A package template can only specify or reference field templates.");

					return new FieldPackageTemplate(this, element);
				default:
					throw new TemplateTypeIsNotSupportedException(element.Name.ToString());
			}
		}

		public Template[] GetTemplates(bool creatablesOnly)
		{
			return creatablesOnly ? _items.Where(t => t.IsCreatable).ToArray() : _items.ToArray();
		}

		public Template[] GetTemplates(Type type, bool creatablesOnly)
		{
			// The test is the exact runtime type, GetType() == type, so instances of derived
			// template classes are not returned.
			return creatablesOnly ? _items.Where(t => t.IsCreatable && t.GetType() == type).ToArray() : _items.Where(t => t.GetType() == type).ToArray();
		}

		public Template Lookup(Template template)
		{
			return (template == null) ? null : Lookup(template.Name);
		}

		public Template Lookup(string name)
		{
			// A null or empty name returns null; otherwise the first template whose name matches,
			// ignoring case, is returned.
			return string.IsNullOrEmpty(name) ? null : _items.FirstOrDefault(t => string.Compare(t.Name, name, StringComparison.CurrentCultureIgnoreCase) == 0);
		}
	}
}
