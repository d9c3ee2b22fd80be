using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Nordalix.Database.Administration.Core.Templates;

namespace Nordalix.Database.Administration.Core
{
    /// <summary>
    /// A base class for items identified by an Id.
    /// </summary>
    [DataContract(IsReference = true)]
    public abstract class AttributedItemBase : SimpleItem
    {
        [DataMember]
        internal Template _template;

        /// <summary>
        /// Gets a value indicating whether the item is part of the standard distributions.
        /// </summary>
        /// <remarks>All system abbreviations has to be in the range 0-1000.</remarks>
        public virtual bool IsSystem
        {
            get
            {
                if (Id <= 0) { return false; }   // not an existing item
                if (Id <= 1000) { return true; } // abbreviation within the system range (0 -> 1000)
                return false;
            }
        }

        public virtual Template Template
        {
            get { return _template; }
            internal set { _template = value; }
        }

        /// <summary>
        /// Looks up an attribute by name.
        /// </summary>
        /// <param name="name">The name of the attribute to get.</param>
        /// <returns>If found, an instance of Attribute. If not, null.</returns>
        public abstract Core.Attribute Attribute(string name);

        public Core.Attribute Attribute(AttributeMetadata metadata)
        {
            if (metadata == null) { throw new ArgumentRequiredException("metadata"); }
            return this.Attribute(metadata.Name);
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>An IEnumerator object that can be used to iterate through the collection.</returns>
        public abstract List<Core.Attribute>.Enumerator GetEnumerator();

        public virtual List<Core.Attribute> AttributesToList()
        {
            return null;
        }

        public string GetAttribute(string name)
        {
            Core.Attribute attribute = this.Attribute(name);

            if (attribute == null || attribute.Value == null) { return string.Empty; }

            return attribute.ToString();
        }

        public int GetAttribute(string name, int defaultValue)
        {
            Core.Attribute attribute = this.Attribute(name);

            int result;
            if (attribute != null && attribute.Value != null && int.TryParse(attribute.ToString(), out result))
            {
                return result;
            }

            return defaultValue;
        }

        public bool GetAttribute(string name, bool defaultValue)
        {
            this.Attribute(name);

            return (GetAttribute(name, defaultValue ? 1 : 0) != 0);
        }

        public object GetAttribute(string name, object defaultvalue)
        {
            Core.Attribute attribute = this.Attribute(name);

            if (attribute == null) { return defaultvalue; }

            return attribute.Value;
        }

        public DateTime GetAttribute(string name, DateTime defaultValue)
        {
            Core.Attribute attribute = this.Attribute(name);

            DateTime result;
            if (attribute != null && attribute.Value != null && DateTime.TryParse(attribute.Value.ToString(), out result))
            {
                return result;
            }

            return defaultValue;
        }

        internal DateTime? GetAttributeDate(string name)
        {
            Core.Attribute attribute = this.Attribute(name);

            DateTime? result = null;
            DateTime _date;
            if (attribute != null && attribute.Value != null && DateTime.TryParse(attribute.Value.ToString(), out _date))
            {
                result = _date;
            }

            return result;
        }

        internal string GetStrippedSqlAttribute(string name)
        {
            string value = this.GetAttribute(name);
            if (!string.IsNullOrWhiteSpace(value))
            {
                if (string.Compare(value,
                                   "N''",
                                   StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    return string.Empty;
                }
                if (string.Compare(value,
                                   "''",
                                   StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    return string.Empty;
                }
            }
            return value;
        }

        /// <summary>
        /// Gets a value indicating whether an attribute is readable in the client based on the state of the item.
        /// </summary>
        /// <param name="name">The name of the attribute to check for readability.</param>
        /// <returns>True if readable; otherwise false.</returns>
        internal virtual bool IsAttributeReadable(string name)
        {
            return true;
        }

        /// <summary>
        /// Gets a value indicating whether an attribute is writeable in the client based on the state of the item.
        /// </summary>
        /// <param name="name">The name of the attribute to check for writeability.</param>
        /// <returns>True if writeable; otherwise false.</returns>
        internal virtual bool IsAttributeWriteable(string name)
        {
            return true;
        }

        /// <summary>
        /// Evaluates an item's attributes against a single condition.
        /// </summary>
        /// <param name="condition">The condition to test against.</param>
        /// <returns>True if the condition returned true, otherwise false.</returns>
        public bool Matches(AttributeCondition condition)
        {
            if (condition == null) { return true; }
            Core.Attribute attribute = this.Attribute(condition.Name);
            if (attribute == null) { return false; }
            return (string.Compare(attribute.ToString(), condition.Value, StringComparison.CurrentCultureIgnoreCase) == 0);
        }

        /// <summary>
        /// Evaluates an item's attributes against one or more conditions.
        /// </summary>
        /// <param name="conditions">One or more conditions to test against.</param>
        /// <returns>True if all conditions were true, otherwise false.</returns>
        public bool Matches(AttributeCondition[] conditions)
        {
            if (conditions == null || conditions.Length == 0) { return true; }
            foreach (AttributeCondition condition in conditions)
            {
                if (!Matches(condition)) { return false; }
            }
            return true;
        }

        /// <summary>
        /// Sets or modifies an attribute.
        /// This will enforce a validation against type and definition and relations to other attributes, if 
        /// the Validate property has been set to true.
        /// </summary>
        /// <param name="name">The name of the attribute.</param>
        /// <param name="value">The value to set or modify.</param>
        /// <param name="validate">Whether or not the attribute is to be validated.</param>
        internal virtual void SetAttribute(string name, object value, bool validate)
        {
            Core.Attribute attribute = this.Attribute(name);
            if (attribute != null)
            {
                if (value is bool) { value = ((bool)value) ? 1 : 0; }
                attribute.SetValue(value, validate);
            }
        }

        /// <summary>
        /// Sets or modifies an attribute.
        /// This will enforce a validation against type and definition and relations to other attributes, if 
        /// the Validate property has been set to true.
        /// </summary>
        /// <param name="name">The name of the attribute.</param>
        /// <param name="value">The value to set or modify.</param>
        public abstract void SetAttribute(string name, object value);

        /// <summary>
        /// Validates an attribute of the item.
        /// </summary>
        /// <param name="name">The name of the attribute to validate.</param>
        /// <param name="value">The value of the attribute to validate.</param>
        /// <param name="changing">True if the attribute is changing, otherwise false.</param>
        internal virtual void ValidateAttribute(string name, object value, bool changing) { }

        /// <summary>
        /// Validates an attribute and any relating values in its child item(s).
        /// </summary>
        /// <param name="name">The name of the attribute to validate.</param>
        /// <param name="childName">The name of the attribute of the child item to validate.</param>
        /// <param name="value">The current value.</param>
        /// <param name="changing">True if the attribute is changing, false otherwise.</param>
        internal virtual void ValidateChildAttribute(string name, string childName, object value, bool changing) { }
    }
}
