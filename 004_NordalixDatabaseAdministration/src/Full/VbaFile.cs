/*
 * Represents the database's VBA file, whose file type is 121. The constructor binds to an existing
 * file element when one is found and takes its id; otherwise it takes the next id and starts as
 * New. GetOwnerElement picks that element: the only one of the type, or among several the one
 * named "VBA 10.0". For a new file, the guid, folder and name attributes get defaults as they are
 * loaded. A new file without data reads as Undefined. Refresh ignores the element it is given and
 * looks its own element up again.
 */
using System.Linq;
using System.Xml.Linq;
using Nordalix.Database.Administration.Core;
using Nordalix.Database.Administration.Core.Utils;
using Nordalix.Database.Administration.Simple;

namespace Nordalix.Database.Administration.Full
{
    public class VbaFile : File
    {
        /// <summary>
        /// Passes null as the element, so the owner element is resolved here by file type instead.
        /// </summary>
        internal VbaFile(Database database) : base(database, null)
        {
            var owner = this.GetOwnerElement();

            if (owner != null)
            {
                this.OwnerElement = owner;
                this.Id = owner.GetAttributeValueInt("idfile", 0);
                this.State = ItemState.Undefined;
            }
            else
            {
                this.Id = IdProvider.GetNextId();
                this.State = ItemState.New;
            }
        }

        protected override bool CacheData
        {
            get
            {
                return false;
            }
        }

        protected override int FileTypeId
        {
            get
            {
                return 121;
            }
        }

        public override ItemState State
        {
            get
            {
                var returnValue = base.State;

                // A new file whose Data has length zero reports Undefined. It reports New only
                // once data is present.
                if (returnValue == ItemState.New && this.Data.Length == 0)
                {
                    returnValue = ItemState.Undefined;
                }

                return returnValue;
            }

            internal set
            {
                base.State = value;
            }
        }

        protected override bool FinalizeLoadedAttribute(Attribute attribute)
        {
            bool returnValue = base.FinalizeLoadedAttribute(attribute);

            // Defaults are written only when the base accepted the attribute and the file is still
            // new. Existing files keep their stored values.
            if (returnValue &&
                base.State == ItemState.New)
            {
                if (string.Compare(attribute.Metadata.Name, "guid", true) == 0)
                {
                    attribute.SetValue(string.Empty, false);
                }
                else if (string.Compare(attribute.Metadata.Name, "folder", true) == 0)
                {
                    attribute.SetValue("System", false);
                }
                else if (string.Compare(attribute.Metadata.Name, "name", true) == 0)
                {
                    attribute.SetValue("VBA 10.0", false);
                }
            }

            return returnValue;
        }

        private XElement GetOwnerElement()
        {
            var elements = 
                from e in this.Database.FileStructure.Elements("file")
                where e.GetAttributeValueInt("filetype", 0) == this.FileTypeId
                select e;

            // With two type-121 elements, the one whose name matches "vba 10.0" ignoring case is
            // chosen. If none matches, null is returned and the constructor treats the file as
            // new.
            if (elements.Count() > 1)
            {
                return
                    elements.FirstOrDefault(
                        e =>
                        string.Compare(e.GetAttributeValueString("name"), "VBA 10.0", true) == 0);
            }
            else if (elements.Count() == 1)
            {
                return elements.ElementAt(0);
            }

            return null;
        }

        internal override void Refresh(XElement element)
        {
            // The element argument is not used. If the lookup finds no element, null is passed to
            // base.Refresh.
            if (this.State == ItemState.New ||
                this.State == ItemState.Modified)
            {
                base.Refresh(this.GetOwnerElement());
            }
        }
    }
}
