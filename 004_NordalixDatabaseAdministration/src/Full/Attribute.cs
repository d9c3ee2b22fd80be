/*
 * Binds a core attribute to a loaded item and its database. It takes its initial value from an XML
 * attribute or the metadata default, can take a value from a template attribute, and can be turned
 * into a detached core attribute by ToSimple.
 */
using System;

namespace Nordalix.Database.Administration.Full
{
    using Nordalix.Database.Administration.Core;
    using Nordalix.Database.Administration.Core.Templates;

    /// <summary>
    /// Defines a structural attribute.
    /// </summary>
    public class Attribute : Core.Attribute
    {
        #region Lifecycle
        /// <summary>
        /// Initializes a new instance of the Attribute class.
        /// </summary>
        internal Attribute(AttributedItem attributedItem, Core.AttributeMetadata metadata, System.Xml.Linq.XAttribute value)
            : this(attributedItem, metadata)
        {
            // The XML attribute's text is used when present; otherwise the metadata default is
            // stored, so a missing attribute leaves the value null only when the default is null.
            if (value != null && value.Value != null)
            {
                _value = value.Value;
            }
            else
            {
                _value = metadata.DefaultValue;
            }
        }

        /// <summary>
        /// Initializes a new instance of the Attribute class.
        /// </summary>
        protected Attribute(AttributedItem attributedItem, Core.AttributeMetadata metadata)
            : base(metadata)
        {
            // The item is required because both Database and AttributedItem are taken from it.
            if (attributedItem == null)
            {
                throw new Core.ArgumentRequiredException("attributedItem");
            }

            if (metadata == null)
            {
                throw new ArgumentException("metadata must be specifed.");
            }

            Database = attributedItem.Database;
            AttributedItem = attributedItem;
            Metadata = metadata;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the database for which this attribute has been loaded.
        /// </summary>
        public Database Database { get; private set; }
        #endregion

        #region Methods
        internal virtual void ApplyTemplate(TemplateAttribute template)
        {
            if (template == null)
            {
                throw new Core.ArgumentRequiredException("template");
            }

            // Writes the field directly, bypassing validation, dirty tracking and change events.
            _value = template.Value;
        }

        /// <summary>
        /// Does nothing in this class; subclasses can override Delete and DetachTemplate.
        /// </summary>
        internal virtual void Delete()
        {
        }

        internal virtual void DetachTemplate()
        {
        }

        internal virtual Core.Attribute ToSimple()
        {
            // The copy shares the metadata and value but has no owning item, so its validation and
            // item-based access checks are skipped.
            return new Core.Attribute(Metadata, _value);
        }
        #endregion
    }
}
