using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Nordalix.Database.Administration.Core;

namespace Nordalix.Database.Administration.Simple
{
    /// <summary>
    /// A base class for items identified by an Id.
    /// </summary>
    [DataContract(IsReference = true)]
    [KnownType(typeof(Category))]
    [KnownType(typeof(LocaleString))]
    public abstract class AttributedItem : AttributedItemBase
    {
        [DataMember]
        internal Dictionary<string, Core.Attribute> _attributes;

        /// <summary>
        /// Initializes a new instance of the AttributedItem class.
        /// </summary>
        /// <param name="attributes">The attributes to assign to the item.</param>
        internal AttributedItem(Dictionary<string, Core.Attribute> attributes, Core.Templates.Template template)
        {
            if (attributes == null) { throw new ArgumentException("attributes must be specified."); }
            this.Template = template;
            _attributes = attributes != null ? attributes : new Dictionary<string, Core.Attribute>();
            _attributes.Values.ToList().ForEach(i => i.AttributedItem = this);
        }

        internal Dictionary<string, Core.Attribute> Attributes
        {
            get
            {
                if (_attributes == null)
                {
                    return new Dictionary<string, Core.Attribute>();
                }
                return _attributes;
            }
        }

        /// <summary>
        /// Looks up an attribute by name.
        /// </summary>
        /// <param name="name">The name of the attribute to get.</param>
        /// <returns>If found, an instance of Attribute. If not, null.</returns>
        public override Nordalix.Database.Administration.Core.Attribute Attribute(string name)
        {
            Core.Attribute attribute = null;
            this.Attributes.TryGetValue(name, out attribute);
            return attribute;
        }

        public override List<Nordalix.Database.Administration.Core.Attribute> AttributesToList()
        {
            return _attributes.Values.ToList();
        }

        /// <summary>
        /// Marks the item for deletion.
        /// </summary>
        public virtual void Delete()
        {
            if (this.State != ItemState.Deleted)
            {
                this.State = ItemState.Deleted;
            }
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>An IEnumerator object that can be used to iterate through the collection.</returns>
        public override List<Core.Attribute>.Enumerator GetEnumerator()
        {
            return (from a in Attributes.Values select a).ToList().GetEnumerator();
        }

        public override ItemState State
        {
            get
            {
                if (_state == ItemState.Undefined)
                {
                    bool isDirty = false;
                    if (_attributes != null) { isDirty = _attributes.Values.ToList().Any(a => a.IsDirty); }
                    if (!isDirty) { return ItemState.Undefined; }
                    return ItemState.Modified;
                }
                return _state;
            }
            internal set
            {
                base.State = value;
                if (value == ItemState.Undefined && _attributes != null)
                {
                    _attributes.Values.ToList().ForEach(a => a.IsDirty = false);
                }
            }
        }

        /// <summary>
        /// Sets or modifies an attribute.
        /// This will enforce a validation against type and definition and relations to other attributes, if 
        /// the Validate property has been set to true.
        /// </summary>
        /// <param name="name">The name of the attribute.</param>
        /// <param name="value">The value to set or modify.</param>
        public override void SetAttribute(string name, object value)
        {
            Nordalix.Database.Administration.Core.Attribute a = this.Attribute(name);
            if (a != null)
            {
                if (value is bool) { value = ((bool)value) ? 1 : 0; }

                if (!object.Equals(a.Value, value))
                {
                    a.Value = value;
                    this.State = ItemState.Modified;
                }
            }
        }
    }
}
