/*
 * Holds one attribute value of an item together with its AttributeMetadata, and decides whether
 * the value may be read or written and whether it is valid. Writes go through the Value setter,
 * which calls ValidateBeforeChange, raises a "BeforeChange" notification, stores the value and
 * marks it dirty, then raises "Value" and the metadata name as PropertyChanged events. Readability
 * and writability combine the metadata flags with the owning AttributedItem and its Template.
 * Validation ends in the item's own ValidateAttribute rules, and with no AttributedItem set every
 * validation step returns early. SetValue lets internal callers assign without validation by
 * toggling IsValidateDisabled around the setter.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using Nordalix.Database.Administration.Simple;

namespace Nordalix.Database.Administration.Core
{
    /// <summary>
    /// Database structure attribute core implementation.
    /// </summary>
    [DataContract(IsReference = true)]
    [KnownType(typeof(AttributeLocaleString))]
    [KnownType(typeof(AttributeCategory))]
    [KnownType(typeof(AttributeMetadataOption))]
    [KnownType(typeof(AttributePolicy))]
    [KnownType(typeof(AttributeWithOptions))]
    [KnownType(typeof(AttributeQuery))]
    [KnownType(typeof(AttributeIcon))]
    [KnownType(typeof(AttributeUser))]
    [KnownType(typeof(AttributedItem))]
    [KnownType(typeof(AttributeLocaleStringArray))]
    public class Attribute : INotifyPropertyChanged
    {
        /// <summary>
        /// Occurs when a different property value has been set.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The attribute is dirty.
        /// </summary>
        [DataMember]
        internal bool _isDirty = false;

        /// <summary>
        /// The item to which this attribute belongs.
        /// </summary>
        [DataMember]
        internal AttributedItem _owner;

        /// <summary>
        /// The attribute value.
        /// </summary>
        [DataMember]
        internal object _value;

        /// <summary>
        /// Initializes a new instance of the Attribute class.
        /// </summary>
        internal Attribute(AttributeMetadata metadata, object value)
            : this(metadata)
        {
            // Assigns the field directly, so construction never validates, never marks the
            // attribute dirty and never raises events.
            _value = value;
        }

        /// <summary>
        /// Initializes a new instance of the Attribute class.
        /// </summary>
        protected Attribute(AttributeMetadata metadata)
        {
            // Metadata is required because almost every member below reads it; a null throws
            // ArgumentException before any state is set.
            if (metadata == null)
            {
                throw new ArgumentException("metadata must be specifed.");
            }

            Metadata = metadata;
        }

        /// <summary>
        /// Gets the attributed item to which this attriubte belongs.
        /// </summary>
        [DataMember]
        internal AttributedItemBase AttributedItem { get; set; }

        /// <summary>
        /// Gets a value indicating whether the attribute is marked as dirty.
        /// </summary>
        public virtual bool IsDirty
        {
            get
            {
                return _isDirty;
            }

            internal set
            {
                _isDirty = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the attribute value can be read.
        /// </summary>
        public bool IsReadable
        {
            get
            {
                // Invisible metadata hides the value whatever the item says; otherwise the owning
                // item decides by attribute name.
                if (Metadata.Invisible)
                {
                    return false;
                }

                if (AttributedItem != null)
                {
                    return AttributedItem.IsAttributeReadable(Metadata.Name);
                }

                // This is reached only with no owning item and Metadata.Invisible false, so it
                // yields true.
                return !Metadata.Invisible;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the attribute value can be written.
        /// </summary>
        public bool IsWritable
        {
            get
            {
                // Without an owning item the state is Unknown, which is never New, so the
                // InCreation and Updateable rules below decide alone.
                var state = AttributedItem != null ? AttributedItem.State : ItemState.Unknown;

                // Locale string and category attributes stay writable on a New item even when
                // neither InCreation nor Updateable is set. For example, a non-updatable locale
                // string on a Modified item returns false, but on a New item it goes on to the
                // item and template checks.
                if (Metadata.IsLocaleString)
                {
                    // Only allow changes to LocaleString default languages
                    // in new or updatable items.
                    if (!Metadata.InCreation && !Metadata.Updateable && state != ItemState.New)
                    {
                        return false;
                    }
                }
                else if (Metadata.IsCategory)
                {
                    // Multi-category attributes are never writable through this property, whatever
                    // the item state.
                    if (Metadata.Type == AttributeType.MultiCategory)
                    {
                        return false;
                    }

                    if (!Metadata.InCreation && !Metadata.Updateable && state != ItemState.New)
                    {
                        return false;
                    }
                }
                else
                {
                    // All other attributes depend only on Updateable, whatever the item state.
                    if (!Metadata.Updateable)
                    {
                        return false;
                    }
                }

                if (AttributedItem == null)
                {
                    return true;
                }

                // With a template, both the template and the item must allow the write; a template
                // that does not list the attribute allows it.
                if (AttributedItem.Template == null)
                {
                    return AttributedItem.IsAttributeWriteable(Metadata.Name);
                }

                return AttributedItem.Template.IsAttributeWriteable(Metadata.Name)
                    && AttributedItem.IsAttributeWriteable(Metadata.Name);
            }
        }

        /// <summary>
        /// Gets a value indicating whether validation should be disabled.
        /// </summary>
        protected bool IsValidateDisabled { get; set; }

        /// <summary>
        /// Gets the attribute definition metadata.
        /// </summary>
        [DataMember]
        public AttributeMetadata Metadata { get; internal set; }

        /// <summary>
        /// Gets or sets the attriubte value.
        /// </summary>
        public virtual object Value
        {
            get
            {
                // Only Integer attributes are converted. A stored "42" string comes back as the
                // int 42, while text that fails int.TryParse, such as "abc", is returned exactly
                // as stored.
                object value = _value;

                if (value == null)
                {
                    return value;
                }

                switch (Metadata.DataType)
                {
                    case AttributeDataType.Integer:
                        int result;
                        if (int.TryParse(_value.ToString(), out result))
                        {
                            value = result;
                        }

                        break;
                    default:
                        value = _value;
                        break;
                }

                return value;
            }

            set
            {
                // Validation runs first, so a rejected value throws before any event is raised or
                // the field changes.
                ValidateBeforeChange(value);

                // Listeners get BeforeChange even when the new value equals the old one.
                NotifyPropertyChanged("BeforeChange");

                // Strings compare by content against the stored value, and other types use
                // object.Equals against the value as read. Only a detected change sets IsDirty,
                // and nothing here ever clears it.
                if (value is string)
                {
                    if (!value.ToString().Equals(_value))
                    {
                        _value = value;
                        IsDirty = true;
                    }
                }
                else if (!object.Equals(Value, value))
                {
                    _value = value;
                    IsDirty = true;
                }

                // Both notifications are raised on every assignment, one under the generic name
                // and one under the metadata name, so bindings by either name refresh.
                NotifyPropertyChanged("Value");
                NotifyPropertyChanged(Metadata.Name);
            }
        }

        /// <summary>
        /// Notifies the specified property has changed.
        /// </summary>
        /// <param name="propertyName">specified propertyname</param>
        public void NotifyPropertyChanged(string propertyName)
        {
            // Raise the PropertyChanged event, passing the name of the property whose value has changed.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Sets the specified value and optionally performs validation.
        /// </summary>
        internal void SetValue(object value, bool validate)
        {
            // Disables both ValidateBeforeChange and Validate for this one assignment, then turns
            // validation back on.
            IsValidateDisabled = !validate;
            Value = value;
            IsValidateDisabled = false;
        }

        /// <summary>
        /// Returns a string that represents the value of this instance.
        /// </summary>
        public override string ToString()
        {
            // A null value shows the metadata default rather than an empty string.
            if (_value == null)
            {
                return Metadata.DefaultValueToString();
            }

            return _value.ToString();
        }

        /// <summary>
        /// Validates the attribute with the current value.
        /// </summary>
        internal virtual void Validate()
        {
            // Checks the stored value against the item's current state without the writability
            // check; detached attributes skip validation.
            if (AttributedItem == null)
            {
                return;
            }

            Validate(_value, AttributedItem.State, false);
        }

        /// <summary>
        /// Validates the attribute with the specified value.
        /// </summary>
        private void Validate(object value, ItemState state, bool changing)
        {
            // Validation is skipped while SetValue disables it, for detached attributes, and for
            // deleted items.
            if (IsValidateDisabled)
            {
                return;
            }

            if (AttributedItem == null)
            {
                return;
            }

            if (state == ItemState.Deleted)
            {
                return;
            }

            // Only a change checks writability, and the exception reports the attribute name, the
            // owner and the item id.
            if (changing && !IsWritable)
            {
                throw new AttributeNotWriteableException(Metadata.Name, AttributedItem.Owner, AttributedItem.Id);
            }

            // The required-value check runs only when validating the stored value, not during a
            // change, and binary attributes are exempt. A Modified item with a null value always
            // fails. A New item fails only when the metadata has no default or its default renders
            // as null or empty.
            if (value == null && Metadata.IsNullable == false && Metadata.DataType != AttributeDataType.Binary && !changing)
            {
                if (state == ItemState.Modified)
                {
                    throw new AttributeValueIsRequiredException(Metadata.Name, AttributedItem.Owner, AttributedItem.Id);
                }

                if (state == ItemState.New)
                {
                    if (Metadata.DefaultValue == null || string.IsNullOrEmpty(Metadata.DefaultValueToString()))
                    {
                        throw new AttributeValueIsRequiredException(Metadata.Name, AttributedItem.Owner, AttributedItem.Id);
                    }
                }
            }

            // invoke customized validation rules
            AttributedItem.ValidateAttribute(Metadata.Name, value, changing);
        }

        /// <summary>
        /// Validates the attribute with the specified value before changing value.
        /// </summary>
        protected void ValidateBeforeChange(object value)
        {
            if (IsValidateDisabled)
            {
                return;
            }

            if (AttributedItem == null)
            {
                return;
            }

            // Any state other than New or Deleted, including Unknown, is validated as Modified;
            // deleted items skip validation.
            var state = AttributedItem.State;
            if (state != ItemState.Deleted)
            {
                Validate(value, (state == ItemState.New ? state : ItemState.Modified), true);
            }
        }

        /// <summary>
        /// This method validates child attribute value.
        /// </summary>
        internal void ValidateChildAttribute(string childAttribute, object value, bool changing)
        {
            // Child attribute rules are delegated to the owning item under this attribute's name;
            // detached attributes skip them.
            if (AttributedItem != null)
            {
                AttributedItem.ValidateChildAttribute(Metadata.Name, childAttribute, value, changing);
            }
        }
    }
}
