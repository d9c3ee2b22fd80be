/*
 * Reads typed values from the attributes of one XmlElement given at construction. The Read
 * overloads are lenient: a null element, a missing or empty attribute, or text that does not parse
 * yields the caller's default. ReadInt, ReadBool and ReadString are strict about presence. They go
 * through GetAttribute with mustExist set and throw when the attribute is absent, but they still
 * turn empty or unparsable text into 0 or false. Booleans are stored as integers, and any nonzero
 * number means true.
 */
using System;
using System.Xml;

namespace Nordalix.Satsuma.Utility
{
    /// <summary>
    /// A helper class that simplifies reading values from properties of an XmlElement item.
    /// </summary>
    public class XmlElementItemReader
    {
        /// <summary>
        /// The read XmlElement item. 
        /// </summary>
        protected XmlElement _element = null;

        //## CONSTRUCTORS (1) 

        /// <summary>
        /// Initializes a new instance of the XmlElementItemReader class. 
        /// </summary>
        public XmlElementItemReader(XmlElement element)
        {
            // The element may be null; every reader then behaves as if the attribute were missing.
            _element = element;
        }

        //## PROTECTED METHODS (1) 

        /// <summary>
        /// Returns the XmlAttribute that corresponds with the given name.
        /// </summary>
        /// <param name="name">The name of the required XmlAttribute.</param>
        /// <param name="mustExist">If the required XmlAttribute must exist. If it it must exist an Exception will be thrown if it does not.</param>
        protected XmlAttribute GetAttribute(string name, bool mustExist)
        {
            XmlAttribute attribute = null;
            if (_element != null)
            {
                // GetNamedItem returns null when no attribute has that name, and that null drives
                // the mustExist check below.
                attribute = _element.Attributes.GetNamedItem(name) as XmlAttribute;
            }
            // A null element also ends here, so with mustExist set it throws just as it does for a
            // missing attribute.
            if (attribute == null & mustExist)
            {
                throw new System.Exception(string.Format("The XmlElement does not contains the requested attribute [{0}].", name));
            }
            return attribute;
        }

        //## PUBLIC METHODS (6) 

        /// <summary>
        /// Returns a string value from the supplied property name.
        /// </summary>
        /// <param name="name">The name of the property the value should be returned from. The name is not case sensitive.</param>
        /// <param name="defaultValue">A default value which will be returned if the supplied property name does not exist.</param>
        public string Read(string name, string defaultValue)
        {
            string result = string.Empty;
            if (_element != null)
            {
                // XmlElement.GetAttribute returns an empty string rather than null for a missing
                // attribute, so the check below treats missing and empty alike.
                result = _element.GetAttribute(name);
            }
            if (string.IsNullOrEmpty(result))
            {
                result = defaultValue;
            }
            return result;
        }

        /// <summary>
        /// Returns an integer value from the supplied property name.
        /// </summary>
        /// <param name="name">The name of the property the value should be returned from. The name is not case sensitive.</param>
        /// <param name="defaultValue">A default value which will be returned if the supplied property name does not exist.</param>
        public int Read(string name, int defaultValue)
        {
            int result = defaultValue;
            if (_element != null)
            {
                // TryParse sets result to 0 on failure, so the default has to be put back; for
                // example "12a" returns defaultValue, not 0.
                if (!int.TryParse(_element.GetAttribute(name), out result))
                {
                    result = defaultValue;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns a boolean value from the supplied property name.
        /// </summary>
        /// <param name="name">The name of the property the value should be returned from. The name is not case sensitive.</param>
        /// <param name="defaultValue">A default value which will be returned if the supplied property name does not exist.</param>
        public bool Read(string name, bool defaultValue)
        {
            // Routes through the int reader: "1" or "7" gives true, "0" gives false, and text such
            // as "true" fails to parse and returns defaultValue.
            return this.Read(name, (defaultValue ? 1 : 0)) != 0;
        }

        /// <summary>
        /// Returns the boolean value from the supplied property name.
        /// </summary>
        /// <param name="name">The name of the property the value should be returned from. The name is not case sensitive.</param>
        public bool ReadBool(string name)
        {
            return (this.ReadInt(name) != 0);
        }

        /// <summary>
        /// Returns the integer value from the supplied property name.
        /// If the property does not exist an exception will be thrown.
        /// </summary>
        /// <param name="name">The name of the property the value should be returned from. The name is not case sensitive.</param>
        public int ReadInt(string name)
        {
            XmlAttribute attribute = this.GetAttribute(name, true);
            int result = 0;
            // An attribute that exists but is empty reads as 0; unparsable text also leaves 0
            // because TryParse writes 0 on failure.
            if (attribute.Value.Length > 0)
            {
                int.TryParse(attribute.Value, out result);
            }
            return result;
        }

        /// <summary>
        /// Returns the string value from the supplied property name.
        /// If the property does not exist an exception will be thrown.
        /// </summary>
        /// <param name="name">The name of the property the value should be returned from. The name is not case sensitive.</param>
        public string ReadString(string name)
        {
            // Returns the text as stored, including an empty string when the attribute is present
            // but blank.
            return this.GetAttribute(name, true).Value;
        }
    }
}
