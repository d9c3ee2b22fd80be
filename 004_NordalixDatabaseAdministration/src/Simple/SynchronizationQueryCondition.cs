namespace Nordalix.Database.Administration.Simple
{
    using System;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Xml.Linq;
    using Nordalix.Database.Administration.Core;
    using Nordalix.Database.Administration.Core.Utils;

    /// <summary>
    /// Represents a condition for a query for synchronization filters.
    /// </summary>
    [DataContract(IsReference = true)]
    public class SynchronizationQueryCondition
    {
        [DataMember]
        internal bool _or;

        [DataMember]
        internal string _operator = string.Empty;

        [DataMember]
        internal string _type1 = string.Empty;

        [DataMember]
        internal string _type2 = string.Empty;

        [DataMember]
        internal string _value1 = string.Empty;

        [DataMember]
        internal string _value2 = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="SynchronizationQueryCondition"/> class.
        /// </summary>
        public SynchronizationQueryCondition()
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="SynchronizationQueryCondition"/> class.
        /// </summary>
        /// <param name="element">The element to base the condition on.</param>
        internal SynchronizationQueryCondition(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentException("element must be specified.");
            }

            Operator = element.GetAttributeValueString("operator");
            Or = element.GetAttributeValueInt("or", 0) != 0 ? true : false;

            XElement exp = element.Elements("exp").ElementAtOrDefault(0);
            if (exp != null)
            {
                Type1 = exp.GetAttributeValueString("type");
                Value1 = exp.Value;

                exp = element.Elements("exp").ElementAtOrDefault(1);
                if (exp != null)
                {
                    Type2 = exp.GetAttributeValueString("type");
                    Value2 = exp.Value;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this condition has changes.
        /// </summary>
        [DataMember]
        public bool IsDirty
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets or sets the operator symbol to use for this condition.
        /// </summary>
        /// <value>The operator.</value>
        public string Operator
        {
            get
            {
                return _operator;
            }

            set
            {
                if (string.Compare(_operator, value, StringComparison.CurrentCultureIgnoreCase) != 0)
                {
                    _operator = value;
                    IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating weither connect with or as an operator.
        /// </summary>
        /// <value><c>true</c> if or; otherwise, <c>false</c>.</value>
        public bool Or
        {
            get
            {
                return _or;
            }

            set
            {
                if (_or != value)
                {
                    _or = value;
                    IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Gets the type of the value on left side.
        /// </summary>
        public string Type1
        {
            get
            {
                return _type1;
            }

            set
            {
                if (string.Compare(_type1, value, StringComparison.CurrentCultureIgnoreCase) != 0)
                {
                    _type1 = value;
                    IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Gets the type of the value on right side.
        /// </summary>
        public string Type2
        {
            get
            {
                return _type2;
            }

            set
            {
                if (string.Compare(_type2, value, StringComparison.CurrentCultureIgnoreCase) != 0)
                {
                    _type2 = value;
                    IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Gets the value or reference on left side.
        /// </summary>
        public string Value1
        {
            get
            {
                return _value1;
            }

            set
            {
                if (string.Compare(_value1, value, StringComparison.Ordinal) != 0)
                {
                    _value1 = value;
                    IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Gets the value or reference on right side.
        /// </summary>
        public string Value2
        {
            get
            {
                return _value2;
            }

            set
            {
                if (string.Compare(_value2, value, StringComparison.Ordinal) != 0)
                {
                    _value2 = value;
                    IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Gets the condition as xml.
        /// </summary>
        /// <value>The xml.</value>
        public XElement Xml
        {
            get
            {
                return new XElement(
                    "condition",
                    new XAttribute("operator", Operator),
                    new XAttribute("or", Or ? "1" : "0"),
                    new XElement(
                        "exp",
                        new XAttribute("type", Type1),
                        new XText(Value1)),
                    new XElement(
                        "exp",
                        new XAttribute("type", Type2),
                        new XText(Value2)));
            }
        }


        /// <summary>
        /// Sets the specified type and value to the field represented by the left side of the condition.
        /// </summary>
        /// <param name="type">The type for the value.</param>
        /// <param name="value">The value.</param>
        public void SetValue1(string type, string value)
        {
            Type1 = type;
            Value1 = value;
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents this instance.</returns>
        public override string ToString()
        {
            return string.Format("{0} {1} {2}", Value1, Operator, Value2);
        }
    }
}
