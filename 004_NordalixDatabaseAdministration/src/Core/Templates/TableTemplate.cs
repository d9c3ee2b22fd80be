namespace Nordalix.Database.Administration.Core.Templates
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.Xml.Linq;

    /// <summary>
    /// Defines a template for a table.
    /// </summary>
    [DataContract(IsReference = true)]
    public class TableTemplate : Template
    {
        /// <summary>
        /// A list of field templates.
        /// </summary>
        [DataMember]
        internal List<FieldTemplate> _fieldTemplates;

        /// <summary>
        /// Initializes a new instance of the <see cref="TableTemplate"/> class.
        /// </summary>
        /// <param name="collection">The template collection where this template belongs.</param>
        /// <param name="element">The element containing the table template.</param>
        internal TableTemplate(TemplateCollection collection, XElement element)
            : base(collection, element)
        {
        }

        /// <summary>
        /// Gets the collection of FieldTemplate.
        /// </summary>
        public FieldTemplate[] FieldTemplates
        {
            get
            {
                if (_fieldTemplates == null)
                {
                    _fieldTemplates = new List<FieldTemplate>();

                    foreach (var template in this.GetTemplates())
                    {
                        if (!(template is FieldTemplate))
                        {
                            throw new InvalidTemplateTypeException(template, typeof(FieldTemplate));
                        }

                        if ((template as FieldTemplate).FieldType == 16)
                        {
                            throw new TemplateFieldTypeNotSupportedException(template.Name, "relation");
                        }

                        _fieldTemplates.Add(template as FieldTemplate);
                    }
                }

                return _fieldTemplates.ToArray();
            }
        }
    }
}
