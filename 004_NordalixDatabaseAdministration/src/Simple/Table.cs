/*
 * Serializable table item whose properties read and write named entries of the attribute
 * dictionary passed to AttributedItem. The constructor sets State from the sign of the id, and
 * each getter casts the stored attribute to its expected type, giving null on a mismatch.
 */
using System;
using System.Collections.Generic;
using Nordalix.Database.Administration.Core;
using Nordalix.Database.Administration.Core.Templates;
using System.Runtime.Serialization;

namespace Nordalix.Database.Administration.Simple
{
    [DataContract(IsReference = true)]
    public class Table : AttributedItem
    {
        internal Table(int id, Dictionary<string, Core.Attribute> attributes, Template template)
            : base(attributes, template)
        {
            this.Id = id;
            // For example, id -3 gives Inserted, while id 0 or 42 gives Unmodified.
            this.State = (id < 0) ? ItemState.Inserted : ItemState.Unmodified;
        }

        public LocaleString Descriptive
        {
            get { return GetAttribute("descriptive", (object)null) as LocaleString; }
        }

        public LocaleString DisplayName
        {
            get { return GetAttribute("localname", (object)null) as LocaleString; }
        }

        public LocaleString DisplayNamePlural
        {
            get { return GetAttribute("localnameplural", (object)null) as LocaleString; }
        }

        public AttributeMetadataOption Label
        {
            // The as cast returns null if the label attribute is absent or holds another type.
            get { return GetAttribute("label", (object)null) as AttributeMetadataOption; }
            set { SetAttribute("label", value); }
        }

        public virtual string Name
        {
            get { return GetAttribute("name"); }
            set { SetAttribute("name", value); }
        }

        public Policy Policy
        {
            get { return GetAttribute("idpolicy", (object)null) as Policy; }
            set { SetAttribute("idpolicy", value); }
        }

        public int TableOrder
        {
            // Passes 999 as the fallback, which is returned when the attribute does not supply a
            // tableorder.
            get { return GetAttribute("tableorder", 999); }
            set { SetAttribute("tableorder", value); }
        }
    }
}
