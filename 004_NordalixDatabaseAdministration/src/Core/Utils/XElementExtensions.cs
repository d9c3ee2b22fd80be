using System;
using System.Xml.Linq;

namespace Nordalix.Database.Administration.Core.Utils
{
    /// <summary>
    /// Provides a set of extension methods for objects of type <see cref="Xml.Linq.XElement"/> to check attributes.
    /// </summary>
    public static class XElementExtensions
    {
        /// <summary>
        /// Gets the value of an attribute within an Xml element.
        /// </summary>
        /// <param name="element">The element whose attribute value to retrieve.</param>
        /// <param name="attributeName">Name of the attribute.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <returns>
        ///     If the attribute is found; the value of the attribute, otherwise the value specified in <paramref name="defaultValue"/>
        /// </returns>
        public static object GetAttributeValue(this XElement element, string attributeName, object defaultValue)
        {
            object value = defaultValue;

            if (element != null)
            {
                value =
                    element.Attribute(attributeName) != null
                    ? element.Attribute(attributeName).Value
                    : defaultValue;
            }

            return value;
        }

        /// <summary>
        /// Gets the value of an attribute within an Xml element as a <see cref="System.Boolean"/> value.
        /// </summary>
        /// <param name="element">The element whose attribute value to retrieve.</param>
        /// <param name="attributeName">Name of the attribute.</param>
        /// <param name="defaultValue">The default value to use if the value cannot be parsed as a <see cref="Boolean"/>.</param>
        /// <returns>
        ///     If the attribute's <see cref="object">value</see> cannot be parsed as a <see cref="System.Boolean"/> value; the value specified in <paramref name="defaultValue"/>, 
        ///     otherwise the parsed <see cref="System.Boolean"/> value of the attribute.
        /// </returns>
        public static bool GetAttributeValueBool(this XElement element, string attributeName, bool defaultValue)
        {
            var value = defaultValue;

            if (element == null)
            {
                return value;
            }

            if (element.Attribute(attributeName) == null)
            {
                return value;
            }

            object rawValue = element.Attribute(attributeName).Value;
            bool parsedValue;
            if (Boolean.TryParse((string)rawValue, out parsedValue))
            {
                return parsedValue;
            }

            int numericValue;
            if (Int32.TryParse((string)rawValue, out numericValue))
            {
                value = (numericValue != 0);
            }

            return value;
        }

        /// <summary>
        /// Gets the value of an attribute within an Xml element as a <see cref="System.Boolean"/> value.
        /// </summary>
        /// <param name="element">The element whose attribute value to retrieve.</param>
        /// <param name="attributeName">Name of the attribute.</param>
        /// <returns>
        ///     If the attribute's <see cref="object">value</see> cannot be parsed as a <see cref="System.Boolean"/> value; <c>false</c>, 
        ///     otherwise the parsed <see cref="System.Boolean"/> value of the attribute.
        /// </returns>
        public static bool GetAttributeValueBool(this XElement element, string attributeName)
        {
            if (element == null)
            {
                return false;
            }

            if (element.Attribute(attributeName) == null)
            {
                return false;
            }

            object rawValue = element.Attribute(attributeName).Value;
            bool value;
            if (Boolean.TryParse((string)rawValue, out value))
            {
                return value;
            }

            int numericValue;
            if (Int32.TryParse((string)rawValue, out numericValue))
            {
                value = (numericValue != 0);
            }
            else if (string.IsNullOrEmpty((string)rawValue))
            {
                value = false;
            }
            else
            {
                throw new FormatException(string.Format("Can't convert {0} to a bool value. " +
                                          "Valid values are the strings true/false and integers (0 is false, all other numbers true) or the empty string (false).", rawValue));
            }

            return value;
        }

        /// <summary>
        /// Gets the value of an attribute within an Xml element as a <see cref="System.DateTime"/> value.
        /// </summary>
        /// <param name="element">The element whose attribute value to retrieve.</param>
        /// <param name="attributeName">Name of the attribute.</param>
        /// <returns>
        ///     If the attribute's <see cref="object">value</see> cannot be parsed as a <see cref="System.DateTime"/> value; <see cref="System.DateTime.MinValue"/>, 
        ///     otherwise the parsed <see cref="System.DateTime"/> value of the attribute.
        /// </returns>
        public static DateTime GetAttributeValueDateTime(this XElement element, string attributeName)
        {
            return GetAttributeValueDateTime(element, attributeName, DateTime.MinValue);
        }

        /// <summary>
        /// Gets the value of an attribute within an Xml element as a <see cref="System.DateTime"/> value.
        /// </summary>
        /// <param name="element">The element whose attribute value to retrieve.</param>
        /// <param name="attributeName">Name of the attribute.</param>
        /// <param name="defaultValue">The default value to use if the value cannot be parsed as a <see cref="DateTime"/>.</param>
        /// <returns>
        ///     If the attribute's <see cref="object">value</see> cannot be parsed as a <see cref="System.DateTime"/> value; <see cref="System.DateTime.MinValue"/>, 
        ///     otherwise the parsed <see cref="System.DateTime"/> value of the attribute.
        /// </returns>
        public static DateTime GetAttributeValueDateTime(this XElement element, string attributeName, DateTime defaultValue)
        {
            var value = GetAttributeValue(element, attributeName, null);

            DateTime newValue;
            if (value != null && DateTime.TryParse((string)value, out newValue))
            {
                return newValue;
            }
            return defaultValue;
        }

        /// <summary>
        /// Gets the value of an attribute within an Xml element as an enumerated value.
        /// </summary>
        /// <param name="element">The element whose attribute value to retrieve.</param>
        /// <param name="attributeName">Name of the attribute.</param>
        /// <param name="defaultValue">The default value to use if the value cannot be parsed as an enumerated value.</param>
        /// <typeparam name="T">The type of the enumerated value. T must be of type <see cref="Enum"/>, will otherwise throw an <see cref="ArgumentException"/>.</typeparam>
        /// <returns>
        ///     If the attribute's <see cref="object">value</see> cannot be parsed as a enumerated value; the value specified in <paramref name="defaultValue"/>, 
        ///     otherwise the parsed enumerated value of the attribute.
        /// </returns>
        /// <exception cref="ArgumentException"><typeparamref name="T"/> is not an <see cref="Enum"/>.</exception>
        public static T GetAttributeValueEnum<T>(this XElement element, string attributeName, T defaultValue) where T : struct, IConvertible
        {
            if (!typeof(T).IsEnum)
            {
                throw new ArgumentException("T must be an enumerated type.");
            }
            var value = GetAttributeValue(element, attributeName, null);
            if (value != null)
            {
                T parsedEnum;
                return Enum.TryParse<T>(value.ToString(), true, out parsedEnum) ? parsedEnum : defaultValue;
            }
            else
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Gets the value of an attribute within an Xml element as a <see cref="System.Int32"/> value.
        /// </summary>
        /// <param name="element">The element whose attribute value to retrieve.</param>
        /// <param name="attributeName">Name of the attribute.</param>
        /// <returns>
        ///     If the attribute's <see cref="object">value</see> cannot be parsed as a <see cref="System.Int32"/> value; 0, 
        ///     otherwise the parsed <see cref="System.Int32"/> value of the attribute.
        /// </returns>
        public static int GetAttributeValueInt(this XElement element, string attributeName)
        {
            return GetAttributeValueInt(element, attributeName, 0);
        }

        /// <summary>
        /// Gets the value of an attribute within an Xml element as a <see cref="System.Int32"/> value.
        /// </summary>
        /// <param name="element">The element whose attribute value to retrieve.</param>
        /// <param name="attributeName">Name of the attribute.</param>
        /// <param name="defaultValue">The default value to use if the value cannot be parsed as an <see cref="Int32"/>.</param>
        /// <returns>
        ///     If the attribute's <see cref="object">value</see> cannot be parsed as a <see cref="System.Int32"/> value; the value specified in <paramref name="defaultValue"/>, 
        ///     otherwise the parsed <see cref="System.Int32"/> value of the attribute.
        /// </returns>
        public static int GetAttributeValueInt(this XElement element, string attributeName, int defaultValue)
        {
            var value = GetAttributeValue(element, attributeName, null);

            int newValue;
            if (value != null && Int32.TryParse((string)value, out newValue))
            {
                return newValue;
            }
            return defaultValue;
        }

        /// <summary>
        /// Gets the value of an attribute within an Xml element as a <see cref="System.String"/> value.
        /// </summary>
        /// <param name="element">The element whose attribute value to retrieve.</param>
        /// <param name="attributeName">Name of the attribute.</param>
        /// <returns>
        ///     If the attribute's <see cref="object">value</see> cannot be parsed as a <see cref="System.String"/> value; <see cref="String.Empty"/>, 
        ///     otherwise the parsed <see cref="System.String"/> value of the attribute.
        /// </returns>
        public static string GetAttributeValueString(this XElement element, string attributeName)
        {
            return GetAttributeValueString(element, attributeName, String.Empty);
        }

        /// <summary>
        /// Gets the value of an attribute within an Xml element as a <see cref="System.String"/> value.
        /// </summary>
        /// <param name="element">The element whose attribute value to retrieve.</param>
        /// <param name="attributeName">Name of the attribute.</param>
        /// <param name="defaultValue">The default value to use if the value cannot be parsed as an <see cref="String"/>.</param>
        /// <returns>
        ///     If the attribute's <see cref="object">value</see> cannot be parsed as a <see cref="System.String"/> value; the value specified in <paramref name="defaultValue"/>, 
        ///     otherwise the parsed <see cref="System.String"/> value of the attribute.
        /// </returns>
        public static string GetAttributeValueString(this XElement element, string attributeName, string defaultValue)
        {
            var value = GetAttributeValue(element, attributeName, null);

            if (value == null)
            {
                return defaultValue;
            }

            return value.ToString();
        }
    }
}
