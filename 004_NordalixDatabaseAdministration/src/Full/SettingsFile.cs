/*
 * Represents the settings file, a file whose type id is 122. On construction it looks for its XML
 * element among the file elements of that type and loads from it. If no element is found, it
 * starts as a new item with a fresh id. While the file is new, empty attributes get default
 * values, and it reports Undefined until it has data.
 */
#region Using Directives

using System.Linq;
using System.Xml.Linq;
using Nordalix.Database.Administration.Core;
using System;
using System.Collections.Generic;
using Nordalix.Database.Administration.Core.Utils;

#endregion Using Directives

namespace Nordalix.Database.Administration.Full
{
    public class SettingsFile : File
    {
        internal SettingsFile(Database database): base(database, null)
        {
            XElement element = GetOwnerElement();
            if (element != null)
            {
                OwnerElement = element;
                Id = element.GetAttributeValueInt("idfile");
                State = ItemState.Undefined;
            }
            else
            {
                Id = IdProvider.GetNextId();
                State = ItemState.New;
            }
        }

        protected override int FileTypeId
        {
            get
            {
                return 122;
            }
        }

        public override ItemState State
        {
            get
            {
                ItemState state = base.State;

                // A new file with empty Data reports Undefined. The stored state stays New, and
                // FinalizeLoadedAttribute reads that stored value through base.State.
                if (state == ItemState.New && Data.Length == 0)
                {
                    state = ItemState.Undefined;
                }

                return state;
            }
            internal set
            {
                base.State = value;
            }
        }

        protected override bool FinalizeLoadedAttribute(Attribute attribute)
        {
            bool empty = base.FinalizeLoadedAttribute(attribute);
            // Defaults fill only empty attributes of a new file, with names compared ignoring
            // case: guid becomes an empty string, folder becomes System and name becomes Settings.
            if (empty && base.State == ItemState.New)
            {
                if (String.Compare(attribute.Metadata.Name, "guid", true) == 0)
                {
                    attribute.SetValue(String.Empty, false);
                }
                else
                    if (String.Compare(attribute.Metadata.Name, "folder", true) == 0)
                    {
                        attribute.SetValue("System", false);
                    }
                    else
                        if (String.Compare(attribute.Metadata.Name, "name", true) == 0)
                        {
                            attribute.SetValue("Settings", false);
                        }
            }
            return empty;
        }

        /// <summary>
        /// Retrieves the element for the current item from the underlying XML 
        /// document.
        /// </summary>
        /// <returns>
        /// The element that represents the current item, otherwise null if there is
        /// no element representation.
        /// </returns>
        private XElement GetOwnerElement()
        {
            IEnumerable<XElement> settingsFiles = Database.FileStructure.Elements("file").Where(e => e.GetAttributeValueInt("filetype") == FileTypeId);
            // With several files of this type, the one named Settings (ignoring case) is taken, or
            // null if none has that name. A single file is taken whatever its name.
            if (settingsFiles.Count() > 1)
            {
                return settingsFiles.FirstOrDefault(e => String.Compare(e.GetAttributeValueString("name"), "Settings", true) == 0);
            }
            else if (settingsFiles.Count() == 1)
            {
                return settingsFiles.ElementAt(0);
            }
            return null;
        }

        internal override void Refresh(XElement element)
        {
            // Only new or modified files refresh, and they use the element found again by
            // GetOwnerElement instead of the one passed in. Because the overridden State is used,
            // a new file without data is skipped.
            if (State == ItemState.New || State == ItemState.Modified)
            {
                // When refreshing a settings file, use the newest element as the owner.
                base.Refresh(GetOwnerElement());
            }
        }
    }
}
