using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Nordalix.Database.Administration.Core;

namespace Nordalix.Database.Administration.Simple
{
    /// <summary>
    /// This class represents one row in the locale-string table, in a database where the tearoutstrings-module is installed.
    /// </summary>
    [DataContract(IsReference = true)]
    public class LocaleString : AttributedItem, ILocaleString
    {
        internal LocaleString(int id, Dictionary<string, Core.Attribute> attributes, Core.Templates.Template template)
            : base(attributes, template)
        {
            this.Id = id;
            this.State = ((id < 0) ? ItemState.New : ItemState.Undefined);
        }

        /// <summary>
        /// Gets or sets a locale string (value) for a o specified language.
        /// </summary>
        /// <param name="key">The key (language) for the string.</param>
        /// <returns>An attribute containg the locale string value.</returns>
        public string this[string key]
        {
            get
            {
                if (Attribute(key) == null) { return ""; }
                return (string)Attribute(key).Value;
            }
            set { this.SetAttribute(key, value); }
        }

        /// <summary>
        /// Gets the CategroyId for the string
        /// </summary>
        public int CategoryId
        {
            get { return GetAttribute("idcategory", 0); }
        }

        /// <summary>
        /// Gets or sets the color for the locale string.
        /// </summary>
        public int? Color
        {
            get
            {
                try
                {
                    object value = GetAttribute("color", null);
                    if (value.ToString() != "")
                    {
                        return int.Parse(value.ToString());
                    }
                    else
                    {
                        return null;
                    }
                }
                catch
                {
                    return null;
                }
            }
            set { this.SetAttribute("color", value); }
        }

        /// <summary>
        /// Gets or sets a boolean value indicating whether a string is active or not.
        /// </summary>
        public bool Inactive
        {
            get { return GetAttribute("inactive", false); }
            set { this.SetAttribute("inactive", value); }
        }

        /// <summary>
        /// Gets or sets the key that defines the string.
        /// </summary>
        public string Key
        {
            get { return GetAttribute("key"); }
            set { this.SetAttribute("key", value); }
        }

        /// <summary>
        /// Gets the owner of the item.
        /// </summary>
        public override string Owner
        {
            get { return "string"; }
        }

        /// <summary>
        /// Gets or sets the StringOrder for the locale string.
        /// </summary>
        public int StringOrder
        {
            get { return GetAttribute("stringorder", 999); }
            set { SetAttribute("stringorder", value); }
        }

        /// <summary>
        /// Gets a timestamp that is set when the copied object is saved on the database.
        /// </summary>
        public string Timestamp
        {
            get { return GetAttribute("timestamp"); }
        }

        /// <summary>
        /// Checks whether the LocaleString contains a specific string or not.
        /// </summary>
        /// <param name="languages">The languages to check.</param>
        /// <param name="value">The string to check for.</param>
        /// <returns>True if string is found, otherwise false.</returns>
        public bool ContainsString(Language[] languages, string value)
        {
            if (languages == null) { return false; }
            else { return ContainsString(languages.Select(l => l.Code).ToArray(), value); }
        }
        /// <summary>
        /// Checks whether the LocaleString contains a specific string or not.
        /// </summary>
        /// <param name="languages">The languages to check.</param>
        /// <param name="value">The string to check for.</param>
        /// <returns>True if string is found, otherwise false.</returns>
        public bool ContainsString(string[] languages, string value)
        {
            if (languages != null && languages.Length > 0)
            {
                foreach (string language in languages)
                {
                    if (string.Compare(GetAttribute(language), value, StringComparison.CurrentCultureIgnoreCase) == 0) { return true; }
                }
            }
            return false;
        }

        /// <summary>
        /// Gets all active strings for a given collection of languages as an array of strings.
        /// </summary>
        /// <param name="languages">The languages to get strings for.</param>
        /// <returns>An array of strings containing all the strings of active languages.</returns>
        public string[] GetActiveStrings(LanguageCollection languages)
        {
            List<string> values = new List<string>();
            if (languages != null && languages.ActiveLanguages != null)
            {
                string value;
                foreach (Language language in languages.ActiveLanguages)
                {
                    value = GetAttribute(language.Code);
                    if (!string.IsNullOrEmpty(value)) { values.Add(value); }
                }
            }
            return values.ToArray();
        }

        /// <summary>
        /// Gets the value for a specific language.
        /// </summary>
        /// <param name="language">The code of the language to get.</param>
        /// <returns>A string containing the locale string.</returns>
        public string GetString(string language)
        {
            Nordalix.Database.Administration.Core.Attribute attribute = this.Attribute(language);
            if (attribute != null) { return (string)attribute.Value; }
            throw new LanguageNotSupportedException(language);
        }

        /// <summary>
        /// Gets locale strings for a collection of languages.
        /// </summary>
        /// <param name="languages">The collection of languages to get strings for.</param>
        /// <returns>An array of strings, one for each language specified</returns>
        /// <remarks>Attributes with no matchin language or no value will be omitted in the returning array.</remarks>
        public string[] GetStrings(Language[] languages)
        {
            List<string> values = new List<string>();
            if (languages != null)
            {
                string value;
                foreach (Language language in languages)
                {
                    value = GetAttribute(language.Code);
                    if (!string.IsNullOrEmpty(value)) { values.Add(value); }
                }
            }
            return values.ToArray();
        }

        /// <summary>
        /// Gets locale strings for a collection of languages.
        /// </summary>
        /// <param name="languages">The collection of languages to get strings for.</param>
        /// <returns>An array of strings, one for each language specified</returns>
        public string[] GetStrings(string[] languages)
        {
            List<string> values = new List<string>();
            foreach (string language in languages)
            {
                string value = GetAttribute(language);
                if (!string.IsNullOrEmpty(value)) { values.Add(value); }
            }
            return values.ToArray();
        }

        /// <summary>
        /// Sets a string value for all active language attributes in the item.
        /// </summary>
        /// <param name="languages">The languages to set values for.</param>
        /// <param name="value">The value to set.</param>
        public void SetActiveStrings(LanguageCollection languages, string value)
        {
            if (languages != null && languages.ActiveLanguages != null)
            {
                this.SetStrings(languages.ActiveLanguages.Select(l => l.Code).ToArray(), value);
            }
        }

        /// <summary>
        /// Sets a value for a specific language attribute.
        /// </summary>
        /// <param name="language">The language to set a value for.</param>
        /// <param name="value">The value to set.</param>
        public void SetString(string language, string value) { this.SetAttribute(language, value); }

        /// <summary>
        /// Sets a string value for all language attributes in the item that matches the languages specified in the languages collection.
        /// </summary>
        /// <param name="languages">The languages to set values for.</param>
        /// <param name="value">The value to set.</param>
        public void SetStrings(Language[] languages, string value)
        {
            if (languages != null)
            {
                this.SetStrings(languages.Select(l => l.Code).ToArray(), value);
            }
        }

        /// <summary>
        /// Sets a string value for all language attributes in the item.
        /// </summary>
        /// <param name="languages">The languages to set values for.</param>
        /// <param name="value">The value to set.</param>
        public void SetStrings(string[] languages, string value)
        {
            if (languages != null)
            {
                foreach (string language in languages) { this.SetString(language, value); }
            }
        }
    }
}
