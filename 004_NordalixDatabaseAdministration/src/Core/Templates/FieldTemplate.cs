/*
 * Builds a field template from an XML element and requires a nonzero integer fieldtype attribute.
 * On first access it reads the element's tableconditions into AttributeCondition objects and
 * caches them. AppliesToTable uses those conditions to decide whether the template fits a given
 * table item, and each read of TableConditions returns a new array copy of the cached list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;
using Nordalix.Database.Administration.Core.Utils;

namespace Nordalix.Database.Administration.Core.Templates
{
    [DataContract(IsReference = true)]
    public class FieldTemplate : Template
    {
        private List<AttributeCondition> _tableConditions;

        internal FieldTemplate(TemplateCollection collection, XElement element)
            : base(collection, element)
        {
            // A missing or non-numeric attribute also yields 0 here, so the check below rejects it
            // just like an explicit 0.
            this.FieldType = element.GetAttributeValueInt("fieldtype", 0);

            if (this.FieldType == 0)
            {
                throw new TemplatePropertyIsRequiredException(this, "fieldtype");
            }
        }

        [DataMember]
        public int FieldType { get; internal set; }

        public AttributeCondition[] TableConditions
        {
            get
            {
                if (_tableConditions == null)
                {
                    _tableConditions = new List<AttributeCondition>();
                    if (Element.Element("tableconditions") != null)
                    {
                        // A tablecondition without an attribute named attribute gets an empty name
                        // from GetAttributeValueString, which makes the AttributeCondition
                        // constructor throw.
                        Element.Element("tableconditions").Elements("tablecondition").ToList().ForEach(e =>
                        {
                            _tableConditions.Add(
                                new AttributeCondition(
                                    e.GetAttributeValueString("attribute"),
                                    e.GetAttributeValueString("value")));
                        });
                    }
                }

                return _tableConditions.ToArray();
            }
        }

        public bool AppliesToTable(AttributedItemBase table)
        {
            if (table == null)
            {
                throw new ArgumentRequiredException("table");
            }
            // The owner is compared as an exact, case-sensitive string, so only the owner text
            // table passes.
            if (!table.Owner.Equals("table"))
            {
                throw new ItemException("The specified item argument must of type 'table'.");
            }

            // With no conditions the template applies to every table; otherwise the decision is
            // left to table.Matches.
            if (TableConditions.Length == 0)
            {
                return true;
            }

            return table.Matches(TableConditions);
        }
    }
}
