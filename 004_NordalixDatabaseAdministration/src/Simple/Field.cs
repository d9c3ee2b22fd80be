using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Nordalix.Database.Administration.Core;
using Nordalix.Database.Administration.Core.Meta;
using Nordalix.Database.Administration.Core.Utils;
using Nordalix.Database.Administration.Core.Templates;

namespace Nordalix.Database.Administration.Simple
{
    [KnownType(typeof(RelationField))]
	[DataContract(IsReference = true)]
	public class Field : AttributedItem
	{
        public Field(int id, FieldType fieldType, Dictionary<string, Core.Attribute> attributes, Template template)
            : base(attributes, template)
        {
            this.Id = id;
            this.FieldType = fieldType;
            this.State = id < 0 ? ItemState.New : ItemState.Undefined;
        }

        /// <summary>
        /// Gets the display name of the field.
        /// </summary>
        /// <value>The display name.</value>
        public LocaleString DisplayName
        {
            get
            {
                return GetAttribute("localname", (object)null) as LocaleString;
            }
        }

        /// <summary>
        /// Gets or sets the order of the field.
        /// </summary>
        /// <value>The order.</value>
        public int FieldOrder
        {
            get
            {
                return GetAttribute("fieldorder", 1);
            }
            set
            {
                SetAttribute("fieldorder", value);
            }
        }

        /// <summary>
        /// Gets the type of the field.
        /// </summary>
        /// <value>The field type.</value>
        [DataMember]
        public FieldType FieldType { get; internal set;  }

        /// <summary>
        /// Gets or sets the field label.
        /// </summary>
        /// <value>The label.</value>
        public AttributeMetadataOption Label
        {
            get
            {
                return GetAttribute("label", (object)null) as AttributeMetadataOption;
            }
            set
            {
                SetAttribute("label", value);
            }
        }

        /// <summary>
        /// Gets or sets the name of the system internal field.
        /// </summary>
        /// <value>The name.</value>
        public virtual string Name
        {
            get
            {
                return GetAttribute("name");
            }
            set
            {
                SetAttribute("name", value);
            }
        }

        /// <summary>
        /// Gets the owner of the field.
        /// </summary>
        /// <value>
        /// 'field'.
        /// </value>
        public override string Owner
        {
            get
            {
                return "field";
            }
        }

        /// <summary>
        /// Gets or sets the policy of the field.
        /// </summary>
        /// <value>The policy.</value>
        public Policy Policy
        {
            get
            {
                return GetAttribute("idpolicy", (object)null) as Policy;
            }
            set
            {
                SetAttribute("idpolicy", value);
            }
        }

        /// <summary>
        /// Gets the id of the table.
        /// </summary>
        /// <value>The table.</value>
        public int Table
        {
            get { return GetAttribute("idtable", 0); }
        }
    }
}
