/*
 * Wraps one XML template element from a TemplateCollection and exposes its name, flags, attributes
 * and properties. The constructor reads name, iscreatable and isattached at once. Attributes and
 * Properties parse their child lists lazily on first access and cache them in the serialized
 * fields. Attribute and property lookups match names ignoring case and fall back to a caller's
 * default, and the int and bool variants parse the stored text. Nested template elements are
 * resolved through the owning collection, which also lets an attribute element carry a category or
 * string template.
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
    /// Defines a structural template.
    /// </summary>
    [DataContract(IsReference = true)]
    [KnownType(typeof(FieldTemplate))]
    [KnownType(typeof(FieldTemplate[]))]
    [KnownType(typeof(FieldPackageTemplate))]
    [KnownType(typeof(RelationTemplate))]
    [KnownType(typeof(TableTemplate))]
    [KnownType(typeof(CategoryTemplate))]
    [KnownType(typeof(StringTemplate))]
    public abstract class Template
    {
        /// <summary>
        /// The collection of template attributes specified in the XML.
        /// </summary>
        [DataMember]
        internal List<TemplateAttribute> _attributes;

        /// <summary>
        /// The collection of template properties specified in the XML.
        /// </summary>
        [DataMember]
        internal List<TemplateProperty> _properties;

        internal Template(TemplateCollection collection, XElement element)
        {
            if (collection == null)
            {
                throw new ArgumentRequiredException("collection");
            }

            if (element == null)
            {
                throw new ArgumentRequiredException("element");
            }

            // Both arguments are required because every lookup reads Element and nested templates
            // resolve through Collection. Any non-zero iscreatable or isattached value sets the
            // matching flag.
            Collection = collection;
            Element = element;
            Name = element.GetAttributeValueString("name");
            IsCreatable = element.GetAttributeValueInt("iscreatable", 0) != 0;
            IsAttached = element.GetAttributeValueInt("isattached", 0) != 0;
        }

        /// <summary>
        /// Gets the attributes specified in the template element.
        /// </summary>
        public TemplateAttribute[] Attributes
        {
            get
            {
                // The list is built once. After that, or after deserialization restores it, the
                // XML is not read again, and each call returns a new array copy.
                if (_attributes == null)
                {
                    _attributes = new List<TemplateAttribute>();

                    if (Element.Element("attributes") != null)
                    {
                        foreach (XElement element in Element.Element("attributes").Elements("attribute"))
                        {
                            // Building category values and options to be able to know which values that are allowed before sending it to the server for validation.
                            if (element.Elements().Count() == 1)
                            {
                                // An attribute element with exactly one child element is resolved
                                // as a template. Only the exact CategoryTemplate or StringTemplate
                                // types are kept, so any other type or an unresolved child adds
                                // nothing.
                                var templ = Collection.GetTemplate(element.Elements().FirstOrDefault());
                                if (templ != null)
                                {
                                    if (templ.GetType() == typeof(CategoryTemplate))
                                    {
                                        _attributes.Add(new TemplateAttributeCategory(element, templ as CategoryTemplate));
                                    }
                                    else if (templ.GetType() == typeof(StringTemplate))
                                    {
                                        _attributes.Add(new TemplateAttributeString(element, templ as StringTemplate));
                                    }
                                }
                            }
                            else
                            {
                                // Elements with no child or with several children become plain
                                // attributes that inherit the template's IsAttached flag.
                                _attributes.Add(new TemplateAttribute(element, IsAttached));
                            }

                        }
                    }
                }

                return _attributes.ToArray();
            }
        }

        /// <summary>
        /// Gets the collection to which this template belongs.
        /// </summary>
        [DataMember]
        internal TemplateCollection Collection { get; set; }

        /// <summary>
        /// Gets the template description.
        /// </summary>
        public string Description
        {
            get
            {
                return GetProperty("description", string.Empty);
            }
        }

        /// <summary>
        /// Gets the display name of the item.
        /// </summary>
        public string DisplayName
        {
            get
            {
                // Falls back to the template name when no displayname property exists.
                return GetProperty("displayname", Name);
            }
        }

        /// <summary>
        /// Gets the actual template XML element for this instance.
        /// </summary>
        [DataMember]
        internal XElement Element { get; set; }

        /// <summary>
        /// Gets a value indicating to what extent the behavior should be modified.
        /// </summary>
        [DataMember]
        public bool IsCreatable { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether or not the behavior of the template is attached or detached.
        /// </summary>
        [DataMember]
        public bool IsAttached { get; internal set; }

        /// <summary>
        /// Gets the name of the template.
        /// </summary>
        [DataMember]
        public string Name { get; internal set; }

        /// <summary>
        /// Gets a collection of properties specified in the template element.
        /// </summary>
        public TemplateProperty[] Properties
        {
            get
            {
                if (_properties == null)
                {
                    // Parsed once, like Attributes; each property element becomes one
                    // TemplateProperty.
                    _properties = new List<TemplateProperty>();

                    if (Element.Element("properties") != null)
                    {
                        Element.Element("properties").Elements("property").ToList().ForEach(e => _properties.Add(new TemplateProperty(e)));
                    }
                }

                return _properties.ToArray();
            }
        }

        /// <summary>
        /// Gets the raw XML element for this instance.
        /// </summary>
        public XElement Xml
        {
            get
            {
                return Element;
            }
        }

        /// <summary>
        /// Gets the specified attribute from this template.
        /// </summary>
        public TemplateAttribute Attribute(string name)
        {
            // Returns the first attribute whose name matches ignoring case, or null when none
            // does.
            return Attributes.FirstOrDefault(a => string.Compare(a.Name, name, StringComparison.CurrentCultureIgnoreCase) == 0);
        }

        /// <summary>
        /// Determines whether specified object is equal to the current object.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, null))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // A string is compared against Name with case-sensitive current-culture rules.
            // Another template counts as equal when its name is the same; any other object does
            // not.
            if (obj is string)
            {
                return string.Compare(Name, obj.ToString(), StringComparison.CurrentCulture) == 0;
            }

            var other = obj as Template;
            return other != null && string.Equals(Name, other.Name);
        }

        /// <summary>
        /// Gets the value of the specified attribute.
        /// </summary>
        public string GetAttribute(string name, string defaultValue)
        {
            var attribute = Attribute(name);
            return attribute != null ? attribute.Value : defaultValue;
        }

        /// <summary>
        /// Gets the value of the specified attribute.
        /// </summary>
        public int GetAttribute(string name, int defaultValue)
        {
            int value;

            // A missing attribute yields the default's text, which parses back to the default;
            // unparseable text such as "abc" also returns the default.
            if (int.TryParse(GetAttribute(name, defaultValue.ToString()), out value))
            {
                return value;
            }

            return defaultValue;
        }

        /// <summary>
        /// Gets the value of the specified attribute.
        /// </summary>
        public bool GetAttribute(string name, bool defaultValue)
        {
            // The value is read as an integer: "1" or any non-zero number is true, "0" is false,
            // and non-numeric text gives the default.
            return GetAttribute(name, defaultValue ? 1 : 0) != 0;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        public override int GetHashCode()
        {
            // Based on Name alone, so templates with the same name share a hash and compare equal.
            return Name.GetHashCode();
        }

        /// <summary>
        /// Gets the value of the specified property.
        /// </summary>
        public string GetProperty(string name, string defaultValue)
        {
            TemplateProperty property = Property(name);
            return property != null ? property.Value : defaultValue;
        }

        /// <summary>
        /// Gets the value of the specified property.
        /// </summary>
        public int GetProperty(string name, int defaultValue)
        {
            int value;

            // Follows the same rules as GetAttribute: a missing property or non-numeric text
            // returns the default.
            if (int.TryParse(GetProperty(name, defaultValue.ToString()), out value))
            {
                return value;
            }

            return defaultValue;
        }

        /// <summary>
        /// Gets the value of the specified property.
        /// </summary>
        public bool GetProperty(string name, bool defaultValue)
        {
            return GetProperty(name, defaultValue ? 1 : 0) != 0;
        }

        /// <summary>
        /// Gets the collection of templates defined in the template element.
        /// </summary>
        protected List<Template> GetTemplates()
        {
            List<Template> templates = new List<Template>();

            if (Element.Element("templates") != null)
            {
                // Every child element of templates is resolved through the collection, in document
                // order.
                foreach (XElement element in Element.Element("templates").Elements())
                {
                    templates.Add(Collection.GetTemplate(element));
                }
            }

            return templates;
        }

        /// <summary>
        /// Confirms whether or not the specified attribute is writeable.
        /// </summary>
        public bool IsAttributeWriteable(string name)
        {
            TemplateAttribute attribute = Attributes.FirstOrDefault(a => string.Compare(a.Name, name, StringComparison.CurrentCultureIgnoreCase) == 0);
            // Attributes the template does not list are writable; listed ones follow their own
            // IsWriteable flag.
            return attribute == null || attribute.IsWriteable;
        }

        /// <summary>
        /// Gets the specified property from this template.
        /// </summary>
        public TemplateProperty Property(string name)
        {
            return Properties.FirstOrDefault(p => string.Compare(p.Name, name, StringComparison.CurrentCultureIgnoreCase) == 0);
        }
    }
}
