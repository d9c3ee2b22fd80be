/*
 * Describes a relation between two field templates taken from exactly two 'field' elements under
 * the template's 'templates' element. Each field template is resolved once through the collection
 * and must carry table conditions. AppliesToTable tests whether a table item can sit on either
 * side of the relation. It can also require that some table in a second set fits the opposite
 * side.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace Nordalix.Database.Administration.Core.Templates
{
    /// <summary>
    /// Defines a relation template.
    /// </summary>
    [DataContract(IsReference = true)]
    public class RelationTemplate : Template
    {
        /// <summary>
        /// The template for the first relation field.
        /// </summary>
        [DataMember]
        internal FieldTemplate _field1Template;

        /// <summary>
        /// The template for the second relation field.
        /// </summary>
        [DataMember]
        internal FieldTemplate _field2Template;

        /// <summary>
        /// Initializes a new instance of the RelationTemplate class.
        /// </summary>
        internal RelationTemplate(TemplateCollection collection, XElement element)
            : base(collection, element)
        {
        }

        /// <summary>
        /// Gets the template for the first relation field.
        /// </summary>
        public FieldTemplate Field1Template
        {
            get
            {
                if (_field1Template == null)
                {
                    // Field 1 is the first 'field' element in document order, resolved through the
                    // collection and cached.
                    _field1Template = Collection.GetTemplate(GetFieldElement(0)) as FieldTemplate;

                    // A relation field must limit which tables it applies to, so an empty
                    // TableConditions list is rejected.
                    if (_field1Template.TableConditions.Length == 0)
                    {
                        throw new InvalidTemplateXmlException("A relation field template must specify table conditions.");
                    }
                }

                return _field1Template;
            }
        }

        /// <summary>
        /// Gets the template for the second relation field.
        /// </summary>
        public FieldTemplate Field2Template
        {
            get
            {
                if (_field2Template == null)
                {
                    // Field 2 is the second 'field' element and is checked the same way as field
                    // 1.
                    _field2Template = Collection.GetTemplate(GetFieldElement(1)) as FieldTemplate;

                    if (_field2Template.TableConditions.Length == 0)
                    {
                        throw new InvalidTemplateXmlException("A relation field template must specify table conditions.");
                    }
                }

                return _field2Template;
            }
        }

        public bool AppliesToTable(AttributedItemBase table)
        {
            if (table == null)
            {
                throw new ArgumentRequiredException("table");
            }

            // Only items whose Owner equals "table" are accepted; anything else throws
            // ItemException.
            if (!table.Owner.Equals("table"))
            {
                throw new ItemException("The specified item argument must of type 'table'.");
            }

            // True when the table fits either side of the relation.
            if (Field1Template.AppliesToTable(table)) { return true; }
            if (Field2Template.AppliesToTable(table)) { return true; }

            return false;
        }

        public bool AppliesToTable(AttributedItemBase table, AttributedItemBase[] tables)
        {
            if (table == null)
            {
                throw new ArgumentRequiredException("table");
            }

            if (tables == null)
            {
                throw new ArgumentRequiredException("tables");
            }

            if (!table.Owner.Equals("table"))
            {
                throw new ItemException("The specified item argument must of type 'table'.");
            }

            // If the table fits field 1, some table in tables must fit field 2, and the reverse
            // holds for field 2; an empty tables array accepts any partner. A table that fits
            // field 1 but finds no partner there is still tried against field 2.
            if (Field1Template.AppliesToTable(table))
            {
                if (tables.Length == 0) { return true; }
                if (tables.Any(t => Field2Template.AppliesToTable(t))) { return true; }
            }

            if (Field2Template.AppliesToTable(table))
            {
                if (tables.Length == 0) { return true; }
                return tables.Any(t => Field1Template.AppliesToTable(t));
            }

            return false;
        }

        /// <summary>
        /// Gets the relation field element which corresponds to the specified index.
        /// </summary>
        private XElement GetFieldElement(int index)
        {
            // Only 0 and 1 are valid, one for each field of a relation.
            if (index < 0 || index > 1)
            {
                throw new System.ArgumentOutOfRangeException("index", index, "The index must be 0 or 1.");
            }

            if (Element.Element("templates") == null)
            {
                throw new InvalidTemplateXmlException("A relation template must specify an element named 'fields'.");
            }

            XElement[] elements = Element.Element("templates").Elements("field").ToArray();

            // Exactly two 'field' children are required; for example one or three throw with that
            // count in the message.
            if (elements.Length != 2)
            {
                throw new InvalidTemplateXmlException(string.Format("A relation template must specify exactly 2 'field' elements. This template specifies {0} element(s).", elements.Length));
            }

            return elements[index];
        }
    }
}
