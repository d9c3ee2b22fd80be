/*
 * Builds and caches metadata read from one attribute-structure XML element: field types, file
 * types, attribute metadata collections and option lists. Display names are resolved through the
 * database's category strings. Each getter reads the XML only on the first request for a given key
 * and then returns the same cached object, so changes made to the element after that first read
 * are not seen. The field-type, file-type and metadata-collection getters share one lock object.
 * AttributeMetadataKey supplies the string Id under which metadata collections are cached.
 */
using System;
using System.Xml.Linq;
using System.Collections.Generic;
using Nordalix.Database.Administration.Core;
using Nordalix.Database.Administration.Core.Meta;
using Nordalix.Database.Administration.Core.Utils;
using System.Linq;

namespace Nordalix.Database.Administration.Full.Meta
{
    public class AttributeProvider
    {
        private FieldTypeCollection _fieldTypes;
        private FileTypeCollection _fileTypes;
        /// <summary>
        /// Single lock shared by FieldTypes, FileTypes and GetAttributeMetadataCollection, so
        /// concurrent first calls build each of those caches only once.
        /// </summary>
        private object _providerLocker = new object();
        /// <summary>
        /// Caches metadata collections by the AttributeMetadataKey.Id string, e.g. "field3" for
        /// name "field" with field type 3; the dictionary uses its default string comparer, which
        /// is case-sensitive.
        /// </summary>
        private Dictionary<string, AttributeMetadataCollection> _metadataCollections = new Dictionary<string, AttributeMetadataCollection>();
        /// <summary>
        /// Caches option collections by the dotted key built in the
        /// GetAttributeMetadataOptionsCollection overloads, such as "field.label.12.4".
        /// </summary>
        private Dictionary<string, AttributeMetadataOptionCollection> _metadataOptionsCollections = new Dictionary<string, AttributeMetadataOptionCollection>();

        /// <summary>
        /// Parameterless construction fails at run time; instances need an XML structure and a
        /// database.
        /// </summary>
        private AttributeProvider()
        {
            throw new Exception("Use AttributeProvider(XDocument attributeDocument) to create AttributeProviders.");
        }

        /// <summary>
        /// Stores both arguments and nothing else; no XML is parsed until a getter first asks for
        /// it.
        /// </summary>
        public AttributeProvider(XElement attributeStructure, Database database)
        {
            if (attributeStructure == null)
            {
                throw new ArgumentException("attributeStructure must be specifed.");
            }

            if (database == null)
            {
                throw new ArgumentException("database must be specified.");
            }

            this.Database = database;

            this.AttributeStructure = attributeStructure;
        }

        private XElement AttributeStructure
        {
            get;
            set;
        }

        internal Database Database
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets a collection of field types.
        /// </summary>
        /// <value>The field types.</value>
        public FieldTypeCollection FieldTypes
        {
            get
            {
                lock (_providerLocker)
                {
                    // Built lazily on first access under the lock; each fieldtype child becomes
                    // one FieldType, in document order.
                    if (_fieldTypes == null)
                    {
                        _fieldTypes = new FieldTypeCollection();
                        foreach (XElement element in this.AttributeStructure.Elements("fieldtype"))
                        {
                            FieldType fieldType = new FieldType();
                            fieldType.Id = element.GetAttributeValueInt("idfieldtype");
                            fieldType.Name = element.GetAttributeValueString("name");
                            fieldType.IsActive = element.GetAttributeValueBool("active");
                            fieldType.IsCreatable = element.GetAttributeValueBool("creatable");

                            // The localname attribute holds a numeric id into the database's
                            // category strings; when the lookup returns null, DisplayName is left
                            // unset.
                            var categoryString = this.Database.Categories.LookupString(element.GetAttributeValueInt("localname"));
                            if (categoryString != null)
                            {
                                fieldType.DisplayName = categoryString.ToSystem();
                            }

                            _fieldTypes.Add(fieldType);
                        }
                    }

                    return _fieldTypes;
                }
            }
        }

        /// <summary>
        /// Gets a collection of file types.
        /// </summary>
        /// <value>The file types.</value>
        public FileTypeCollection FileTypes
        {
            get
            {
                lock (_providerLocker)
                {
                    // Same lazy pattern as FieldTypes, reading filetype children into FileType
                    // objects.
                    if (_fileTypes == null)
                    {
                        _fileTypes = new FileTypeCollection();
                        foreach (XElement element in this.AttributeStructure.Elements("filetype"))
                        {
                            FileType fileType = new FileType();
                            fileType.Id = element.GetAttributeValueInt("idfiletype");
                            fileType.Name = element.GetAttributeValueString("name");
                            fileType.IsCached = element.GetAttributeValueBool("cached");
                            fileType.IsInStructure = element.GetAttributeValueBool("instructure");

                            var category_string = this.Database.Categories.LookupString(element.GetAttributeValueInt("localname"));
                            if (category_string != null)
                            {
                                fileType.DisplayName = category_string.ToSystem();
                            }

                            _fileTypes.Add(fileType);
                        }
                    }

                    return _fileTypes;
                }
            }
        }

        /// <summary>
        /// Gets the attribute metadata collection.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>The attribute metadata collection.</returns>
        public AttributeMetadataCollection GetAttributeMetadataCollection(string name)
        {
            // Wraps the name in a key with no field or file type, so the Id is just the name and
            // the plain Element(name) branch is used.
            return GetAttributeMetadataCollection(new AttributeMetadataKey(name));
        }

        /// <summary>
        /// Gets the attribute metadata collection.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>The attribute metadata collection.</returns>
        public AttributeMetadataCollection GetAttributeMetadataCollection(AttributeMetadataKey key)
        {
            lock (_providerLocker)
            {
                AttributeMetadataCollection collection = null;
                // Cache hit: every later call with the same Id string gets this same collection
                // instance.
                if (_metadataCollections.ContainsKey(key.Id))
                {
                    collection = _metadataCollections[key.Id];
                }
                else
                {
                    XElement element = null;
                    // A field type takes precedence over a file type when both are set on the key.
                    if (!string.IsNullOrEmpty(key.FieldType))
                    {
                        // Picks the first element with the key's name whose fieldtype attribute
                        // text equals the key's FieldType string, e.g. name "field" with
                        // fieldtype="3"; that attribute's integer value (0 if absent) is passed on
                        // to the collection.
                        element = this.AttributeStructure.Elements(key.Name).FirstOrDefault(e => (string)e.Attribute("fieldtype") == key.FieldType);
                        collection = new AttributeMetadataCollection(element, this.Database, element.GetAttributeValueInt("fieldtype", 0));
                        _metadataCollections.Add(key.Id, collection);
                    }
                    else if (!string.IsNullOrEmpty(key.FileType))
                    {
                        element = this.AttributeStructure.Elements(key.Name).FirstOrDefault(e => (string)e.Attribute("filetype") == key.FileType);
                        collection = new AttributeMetadataCollection(element, this.Database, element.GetAttributeValueInt("filetype", 0));
                        _metadataCollections.Add(key.Id, collection);
                    }
                    else
                    {
                        // With no type on the key, this takes the first child element with that
                        // name.
                        element = this.AttributeStructure.Element(key.Name);
                        collection = new AttributeMetadataCollection(element, this.Database);
                        _metadataCollections.Add(key.Id, collection);
                    }
                }

                return collection;
            }

        }

        /// <summary>
        /// Returns the option list for one attribute element, cached under a key made of the owner,
        /// the attribute name, the localname and the option count.
        /// </summary>
        internal AttributeMetadataOptionCollection GetAttributeMetadataOptionsCollection(string owner, XElement attributeElement)
        {
            var optionCount = attributeElement.Elements("option").Count();
            // An element with no option children gets a new, empty collection that is not cached.
            if (optionCount == 0)
            {
                return new AttributeMetadataOptionCollection();
            }

            // An attribute named datatype, in any letter case, gets an empty, uncached collection
            // even when it has options.
            if (string.Compare(attributeElement.GetAttributeValueString("name"), "datatype", true) == 0)
            {
                return new AttributeMetadataOptionCollection();
            }

            // Example: owner "field", name "label", localname "12" and 4 options give the key
            // "field.label.12.4"; two elements that agree on all four parts share one cached
            // collection.
            var key = string.Format("{0}.{1}.{2}.{3}", owner, attributeElement.GetAttributeValueString("name"), attributeElement.GetAttributeValueString("localname"), optionCount.ToString());
            if (!_metadataOptionsCollections.ContainsKey(key))
            {
                AttributeMetadataOptionCollection collection = new AttributeMetadataOptionCollection();

                foreach (var element in attributeElement.Elements("option"))
                {
                    // Each option's display text comes from the category-string lookup of its
                    // localname id, or is null when the lookup finds nothing.
                    var categoryString = this.Database.Categories.LookupString(element.GetAttributeValueInt("localname"));
                    var option = new AttributeMetadataOption(element, categoryString != null ? categoryString.ToSystem() : null);
                    collection.Insert(option);
                }

                _metadataOptionsCollections.Add(key, collection);
            }

            return _metadataOptionsCollections[key];
        }

        /// <summary>
        /// Works like the overload above, except that the caller-supplied extraKey forms the last
        /// key part instead of the option count, e.g. "field.label.12.7" for extraKey 7.
        /// </summary>
        internal AttributeMetadataOptionCollection GetAttributeMetadataOptionsCollection(string owner, XElement attributeElement, int extraKey)
        {
            var optionCount = attributeElement.Elements("option").Count();
            if (optionCount == 0)
            {
                return new AttributeMetadataOptionCollection();
            }

            if (string.Compare(attributeElement.GetAttributeValueString("name"), "datatype", true) == 0)
            {
                return new AttributeMetadataOptionCollection();
            }

            var key = string.Format("{0}.{1}.{2}.{3}", owner, attributeElement.GetAttributeValueString("name"), attributeElement.GetAttributeValueString("localname"), extraKey.ToString());
            if (!_metadataOptionsCollections.ContainsKey(key))
            {
                AttributeMetadataOptionCollection collection = new AttributeMetadataOptionCollection();

                foreach (var element in attributeElement.Elements("option"))
                {
                    var categoryString = this.Database.Categories.LookupString(element.GetAttributeValueInt("localname"));
                    var option = new AttributeMetadataOption(element, categoryString != null ? categoryString.ToSystem() : null);
                    collection.Insert(option);
                }

                _metadataOptionsCollections.Add(key, collection);
            }

            return _metadataOptionsCollections[key];
        }
    }

    /// <summary>
    /// Identifies a metadata collection by element name plus an optional field-type or file-type
    /// id; Id is the string the provider caches under.
    /// </summary>
    public class AttributeMetadataKey
    {
        public AttributeMetadataKey(string name)
        {
            Name = name;
            Id = Name;
        }

        /// <summary>
        /// Id joins the name and the type id with no separator: name "field" and field type 3 give
        /// "field3".
        /// </summary>
        public AttributeMetadataKey(string name, FieldType type)
        {
            Name = name;
            FieldType = type.Id.ToString();
            Id = string.Format("{0}{1}", Name, FieldType);
        }

        public AttributeMetadataKey(string name, FileType type)
        {
            Name = name;
            FileType = type.Id.ToString();
            Id = string.Format("{0}{1}", Name, FileType);
        }

        public string FieldType { get; private set; }

        public string FileType { get; set; }

        public string Id { get; set; }

        public string Name { get; set; }

        #region object overrides

        /// <summary>
        /// Two keys compare equal when their Ids match ignoring case, whatever their Name or type
        /// values are.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is AttributeMetadataKey))
            {
                return false;
            }

            return string.Compare((obj as AttributeMetadataKey).Id, this.Id, true) == 0;
        }

        /// <summary>
        /// The hash uses a case-insensitive comparer, so it agrees with the case-insensitive
        /// Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return StringComparer.CurrentCultureIgnoreCase.GetHashCode(this.Id);
        }

        public override string ToString()
        {
            return this.Id;
        }

        #endregion
    }

}
