/*
 * Stores a query attribute as a SystemFile kept in _value, while Value exposes the query text,
 * read once from the file data's "text" attribute and cached in _query. The constructor turns a
 * numeric XML attribute into a SystemFile whose type is looked up by Metadata.SourcePrm. Setting a
 * new non-blank text passes it to ExpressionParser with Table.Name and writes the resulting
 * definition into the file, creating the file if needed. Table must therefore be assigned before
 * Value is set. ToSimple and ToString report the file id rather than the query text.
 */
using System;
using Nordalix.Database.Administration.Core;
using Nordalix.Database.Administration.Core.Utils;
using System.Xml.Linq;
using Nordalix.Database.Administration.Full.Interfaces;
using Nordalix.Database.LdcQGen;

namespace Nordalix.Database.Administration.Full
{
	/// <summary>
	/// Represents a query attribute file.
	/// </summary>
	public class AttributeQuery : Attribute, IAttributeFile
	{
	    /// <summary>
	    /// Holds the query text; null means it has not been read from the file yet.
	    /// </summary>
	    private object _query;

		/// <summary>
		/// Initializes a new instance of AttributeQuery class.
		/// </summary>
		internal AttributeQuery(AttributedItem owner,
			AttributeMetadata metadata, XAttribute value)
			: base(owner, metadata)
		{
			if (value != null)
			{
                if (value.Value != null)
                {
                    int fileId = 0;
                    // A non-numeric attribute value leaves _value null, so the attribute has no
                    // file and Value returns null.
                    if (int.TryParse(value.Value.ToString(), out fileId))
                    {
                        _value = new SystemFile(this.Database, this.Database.FileTypes.Lookup(metadata.SourcePrm), fileId);
                    }
                }
            }
		}

        /// <summary>
        /// Gets the file connected to the query attribute.
        /// </summary>
        public SystemFile File { get { return _value as SystemFile; } }

		/// <summary>
		/// Gets or sets the Table object from the compiled translation
		/// of the query.
		/// </summary>
		internal Table Table { get; set; }

		#region Attribute

        /// <summary>
        /// Gets or sets the value of the attribute.
        /// </summary>
        public override object Value
        {
            get
            {
                // The file is parsed only on the first read; after a set, _query already holds the
                // new text.
                if (_query == null && _value != null)
                {
                    string queryData = (_value as SystemFile).GetDataString();
                    
                    // Blank file data yields an empty string rather than null, so the setter's
                    // clearing branch treats it as having no query.
                    if (!string.IsNullOrWhiteSpace(queryData))
                    {
                        XElement element = XElement.Parse(queryData);
                        _query = element.GetAttributeValueString("text");
                    }
                    else
                    {
                        _query = string.Empty;
                    }
                }
                
                return _query;
            }

            set
            {
                ValidateBeforeChange(value);

			    // Checked even when clearing, because a non-blank value needs Table.Name for
			    // parsing.
			    if (Table == null)
			    {
				    throw new Exception("Attributes of type AttributeQuery must be assigned a table.");
			    }

                if (value != null && !(value is string))
                {
                    throw new ArgumentException("value must be null or of type string.");
                }

                string val = value as string;
                // Compares against the cached _query field; if it has not been loaded yet (null),
                // any non-blank text counts as a change and the file is rewritten.
                if (!string.IsNullOrWhiteSpace(val) && !val.Equals(_query))
                {
                    _query = val;
                    ExpressionParser parser = new ExpressionParser(this.Database.Xml);                                

                    // calculate new value
                    string definition = string.Empty;
                    // Any other SourcePrm leaves definition empty, so an empty string is written
                    // to the file.
                    if (Metadata.SourcePrm == 2)
                    {
                        definition = parser.ParseOptionQuery(val, this.Table.Name);
                    }
                    else if (Metadata.SourcePrm == 22)
                    {
                        definition = parser.Parse(val, this.Table.Name);    
                    }

                    // save new value
                    if (_value == null)
                    {
                        // A file is created only on the first non-blank set; later sets reuse the
                        // same file and its id.
                        _value = new SystemFile(this.Database, this.Database.FileTypes.Lookup(Metadata.SourcePrm));
                    }

                    (_value as SystemFile).SetDataString(definition);

                    IsDirty = true;
                    // Returning here keeps the clearing branch below from running after a
                    // successful set.
                    return;
                }

                // Reading Value here may load _query from the file; clearing only happens when
                // there is a non-blank query, so clearing an already empty attribute does not mark
                // it dirty.
                if (string.IsNullOrWhiteSpace(val) && !string.IsNullOrWhiteSpace((string)Value))
                {
                    _query = string.Empty;
                    // The file object is kept with null data, so File stays non-null while
                    // ToString can report it as empty.
                    if(_value != null)
                        (_value as SystemFile).SetData(null);
                    IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Returns a Simple attribute object for this attribute.
        /// </summary>
        /// <returns>Simple attribute object containing the current value of 
        /// the current attribute.</returns>
        internal override Core.Attribute ToSimple()
        {
            // Value is read first so the query text is loaded before the Simple object is built.
            object value = Value;
            SystemFile file = File;

            if (file == null)
            {
                // Without a file, a new unsaved SystemFile supplies the id passed to the Simple
                // attribute, paired with empty text.
                file = new SystemFile(this.Database, this.Database.FileTypes.Lookup(Metadata.SourcePrm));
            }

            return new Simple.AttributeQuery(
                    Metadata,
                    (file.Id),
                    value != null ? value.ToString() : string.Empty
                    );
        }

        /// <summary>
        /// Gets the attribute value as a string.
        /// </summary>
        /// <returns>The file id, or the default value.</returns>
        public override string ToString()
        {
            SystemFile file = File;            
            // An empty file, for example after clearing, reports the metadata default instead of
            // its id.
            if (file != null && !file.IsEmpty)
            {
                return file.Id.ToString();
            }

            return Metadata.DefaultValueToString();
        }
        #endregion
	}
}
