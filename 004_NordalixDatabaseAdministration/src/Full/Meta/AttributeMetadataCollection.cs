/*
 * Reads the attribute definitions under one XML collection element into a dictionary keyed by
 * attribute name. For each child named attribute, it gets an option set from the database's
 * attribute provider, keyed by the collection's element name. It also resolves a display name
 * through the categories' locale strings using the localname id. The resulting metadata can be
 * looked up by name or enumerated.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Nordalix.Database.Administration.Core;
using Nordalix.Database.Administration.Core.Utils;

namespace Nordalix.Database.Administration.Full.Meta
{
    public class AttributeMetadataCollection
    {
        /// <summary>
        /// Keyed by AttributeMetadata.Name. Dictionary.Add throws on a duplicate key, so two
        /// attribute elements with the same name make construction fail.
        /// </summary>
        private Dictionary<string, AttributeMetadata> _attributeMetadata = new Dictionary<string, AttributeMetadata>();

        #region Constructor

        public AttributeMetadataCollection(XElement collectionElement, Database database)
        {
            if (collectionElement == null)
            {
                throw new ArgumentException("collectionElement must be specified.");
            }
            if (database == null)
            {
                throw new ArgumentException("database must be specified.");
            }

            Database = database;
            Name = collectionElement.Name.ToString();

            foreach (XElement element in collectionElement.Elements("attribute"))
            {
                AttributeMetadataOptionCollection options = Database.AttributeProvider.GetAttributeMetadataOptionsCollection(Name, element);
                LocaleString displayName = Database.Categories.LookupString(element.GetAttributeValueInt("localname"));
                // When no locale string matches, the display name is null.
                var itemAttributeMetadata = new AttributeMetadata(element, displayName != null ? displayName.ToSystem() : null, options);
                _attributeMetadata.Add(itemAttributeMetadata.Name, itemAttributeMetadata);
            }
        }

        /// <summary>
        /// Works like the first constructor, except that extraKey is passed on to the provider when
        /// it selects the options.
        /// </summary>
        public AttributeMetadataCollection(XElement collectionElement, Database database, int extraKey)
        {
            if (collectionElement == null)
            {
                throw new ArgumentException("collectionElement must be specified.");
            }
            if (database == null)
            {
                throw new ArgumentException("database must be specified.");
            }

            Database = database;
            Name = collectionElement.Name.ToString();

            foreach (XElement element in collectionElement.Elements("attribute"))
            {
                AttributeMetadataOptionCollection options = Database.AttributeProvider.GetAttributeMetadataOptionsCollection(Name, element, extraKey);
                LocaleString displayName = Database.Categories.LookupString(element.GetAttributeValueInt("localname"));
                var itemAttributeMetadata = new AttributeMetadata(element, displayName != null ? displayName.ToSystem() : null, options);
                _attributeMetadata.Add(itemAttributeMetadata.Name, itemAttributeMetadata);
            }
        }

        #endregion Constructors

        #region Public properties

        public int Count
        {
            get
            {
                return this._attributeMetadata.Count;
            }
        }

        internal Database Database { get; private set; }

        public string Name { get; private set; }

        #endregion Public properties

        #region Public methods

        /// <summary>
        /// Returning the value enumerator lets foreach run over the metadata without exposing the
        /// dictionary.
        /// </summary>
        public Dictionary<string, AttributeMetadata>.ValueCollection.Enumerator GetEnumerator()
        {
            return this._attributeMetadata.Values.GetEnumerator();
        }

        /// <summary>
        /// TryGetValue leaves item null for an unknown name. A null name makes the dictionary throw
        /// ArgumentNullException.
        /// </summary>
        public AttributeMetadata Item(string name)
        {
            AttributeMetadata item = null;
            if (this._attributeMetadata != null)
            {
                this._attributeMetadata.TryGetValue(name, out item);
            }
            return item;
        }

        #endregion Public methods
    }
}
