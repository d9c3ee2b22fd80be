/*
 * Wraps an attribute whose value is a SystemFile of the file type that the metadata's SourcePrm
 * names, and exposes the file's bytes as the attribute value. The constructor turns a numeric XML
 * value into a SystemFile reference by id. The Value setter accepts only byte arrays or null,
 * creates the file on the first assignment and marks the attribute dirty. ToSimple and ToString
 * read the file's id and data and fall back to a new file or the metadata default when there is
 * none.
 */
using System;
using System.Xml.Linq;
using Nordalix.Database.Administration.Core;
using Nordalix.Database.Administration.Full.Interfaces;

namespace Nordalix.Database.Administration.Full
{
    public class AttributeIcon : Attribute, IAttributeFile
    {
        internal AttributeIcon(AttributedItem owner, AttributeMetadata metadata, XAttribute value)
            : base(owner, metadata)
        {
            //if we got a value we need to calculate a real type instead of whot we currently have.
            if (value != null && value.Value != null)
            {
                int id = 0;
                // If the text is not an integer, no SystemFile is created here.
                if (Int32.TryParse(value.Value.ToString(), out id))
                {
                    _value = new SystemFile(this.Database, this.Database.FileTypes.Lookup(metadata.SourcePrm), id);
                }
            }
        }

        #region IAttributeFile Members

        public SystemFile File
        {
            get { return _value as SystemFile; }
        }

        #endregion IAttributeFile Members

        public override object Value
        {
            get
            {
                if (_value != null)
                {
                    return (_value as SystemFile).GetData();
                }
                return null;
            }
            set
            {
                // Validation runs before the type check, so ValidateBeforeChange sees whatever
                // object was passed.
                ValidateBeforeChange(value);

                if (value != null && !(value is byte[]))
                {
                    throw new ArgumentException("value must be of type byte[].");
                }
                if (value != null)
                {
                    if (_value == null)
                    {
                        this._value = new SystemFile(
                            this.Database,
                            this.Database.FileTypes.Lookup(this.Metadata.SourcePrm),
                            (value as byte[]));
                    }
                    else
                    {
                        (_value as SystemFile).SetData(value as byte[]);
                    }
                    IsDirty = true;
                }
                else
                {
                    // Assigning null when there is no file does nothing and leaves IsDirty
                    // unchanged; with an existing file, SetData receives null.
                    if (_value != null)
                    {
                        (_value as SystemFile).SetData(value as byte[]);
                        IsDirty = true;
                    }
                }
            }
        }

        internal override Core.Attribute ToSimple()
        {
            SystemFile sysFile = _value as SystemFile;
            if (sysFile == null)
            {
                // With no file yet, a SystemFile built without an id or data supplies the Id and
                // data for the simple copy.
                sysFile = new SystemFile(this.Database, this.Database.FileTypes.Lookup(this.Metadata.SourcePrm));
            }
            return new Simple.AttributeIcon(this.Metadata, sysFile.Id, sysFile.GetData());
        }

        public override string ToString()
        {
            SystemFile sysFile = _value as SystemFile;
            // An empty file is treated the same as no file, so the metadata default is shown
            // instead.
            if (sysFile != null && !sysFile.IsEmpty)
            {
                return sysFile.Id.ToString();
            }
            return this.Metadata.DefaultValueToString();
        }
    }
}
