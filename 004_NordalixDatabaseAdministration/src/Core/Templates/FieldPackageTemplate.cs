/*
 * Describes a package of field templates taken from the child templates of its element, plus
 * optional table conditions that decide which tables the package fits. Both lists are parsed on
 * first access and cached, and each property returns a fresh array. AppliesToTable accepts only
 * items whose Owner is "table". It returns true when there are no conditions and otherwise defers
 * to the table's Matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;
using Nordalix.Database;
using Nordalix.Database.Administration.Core.Utils;

namespace Nordalix.Database.Administration.Core.Templates
{
    /// <summary>
    /// Creates fields based on predefined packages of fields.
    /// </summary>
    /// <example>
    /// <code>
    /// &lt;template typeName="fieldPackage" name="plainText" title="Plaintext"&gt;
    ///    &lt;fieldTemplate name="informationUrl"
    ///             fieldtype="16" fieldsubtype="67" width="50" height="1"
    ///             title="Plaintext" tabTitle="Allmänt" fieldorder="250" valueList="incidentPriority33">
    ///       &lt;descriptions>
    ///         &lt;description itemtype="3" locale="sv" text="Plaintext (sv)"/>
    ///         &lt;description itemtype="3" locale="en-US" text="Plaintext (en)"/>
    ///       &lt;/descriptions&gt;
    ///       &lt;databinding table="table003" field="field008"/>
    ///     &lt;/fieldTemplate&gt;
    /// &lt;/template&gt;
    /// </code>
    /// </example>
    [DataContract(IsReference = true)]
    public class FieldPackageTemplate : Template
    {
        /// <summary>
        /// Part of the data contract, unlike _tableConditions, which is not serialized.
        /// </summary>
        [DataMember]
        internal List<FieldTemplate> _fieldTemplates;
        private List<AttributeCondition> _tableConditions;

        public FieldPackageTemplate(TemplateCollection collection, XElement element)
            : base(collection, element)
        {
        }

        /// <summary>
        /// Gets the field templates specified by the fieldPackage.
        /// </summary>
        public FieldTemplate[] FieldTemplates
        {
            get
            {
                // Built on first access. Every child template must be a FieldTemplate, otherwise
                // InvalidTemplateTypeException is thrown. A FieldTemplate whose FieldType is 16 is
                // refused with TemplateFieldTypeNotSupportedException.
                if (_fieldTemplates == null)
                {
                    _fieldTemplates = new List<FieldTemplate>();

                    foreach (Template template in this.GetTemplates())
                    {
                        if (!(template is FieldTemplate))
                        {
                            throw new InvalidTemplateTypeException(
                                template, typeof(FieldTemplate));
                        }

                        if ((template as FieldTemplate).FieldType == 16)
                            throw new TemplateFieldTypeNotSupportedException(template.Name, "relation");

                        _fieldTemplates.Add(template as FieldTemplate);
                    }
                }

                // ToArray gives each caller its own array, so callers cannot change the cached
                // list.
                return _fieldTemplates.ToArray();
            }
        }

        /// <summary>
        /// Gets the parsed table conditions, if any.
        /// </summary>
        public AttributeCondition[] TableConditions
        {
            get
            {
                if (_tableConditions == null)
                {
                    _tableConditions = new List<AttributeCondition>();

                    // Without a tableconditions element the cached list stays empty, which
                    // AppliesToTable treats as matching every table. Each tablecondition child
                    // adds one AttributeCondition from its attribute and value attributes, in
                    // document order.
                    if (this.Element.Element("tableconditions") != null)
                    {
                        List<XElement> conditionElements = this.Element.Element("tableconditions").Elements(
                            "tablecondition").ToList<XElement>();

                        conditionElements.ForEach((e) =>
                        {
                            _tableConditions.Add(new AttributeCondition(
                                            e.GetAttributeValueString("attribute"),
                                            e.GetAttributeValueString("value")));
                        });
                    }
                }

                return _tableConditions.ToArray();
            }
        }

        #region Methods
        public bool AppliesToTable(AttributedItemBase table)
        {
            if (table == null)
            {
                throw new ArgumentRequiredException("table");
            }

            // A null table has already been rejected. Any Owner other than "table" raises
            // ItemException.
            if (!(table.Owner.Equals("table")))
            {
                throw new ItemException("The specified item argument must of type 'table'.");
            }

            // No conditions means the package fits every table.
            if (this.TableConditions.Length == 0)
            {
                return true;
            }

            return table.Matches(this.TableConditions);
        }
        #endregion
    }
}
