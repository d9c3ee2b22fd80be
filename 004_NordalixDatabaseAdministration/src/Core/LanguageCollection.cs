/*
 * Keeps the database's languages, each with its own IsActive and IsDefault flags, and lets callers
 * read or reset which languages are active and which one is the default. Languages are keyed by
 * code, compared ignoring case. Add drops duplicates, so Lookup finds at most one match. Setters
 * change flags on the stored Language objects rather than replacing them. Matches compares these
 * flags language by language against another collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace Nordalix.Database.Administration.Core
{
    /// <summary>
    /// Represents a database language collection.
    /// </summary>
    [DataContract(IsReference = true)]
    public class LanguageCollection : IEnumerable<Language>
    {
        /// <summary>
        /// The collection of languages.
        /// </summary>
        [DataMember]
        internal List<Language> _languages = new List<Language>();

        /// <summary>
        /// Initializes a new instance of the LanguageCollection class.
        /// </summary>
        internal LanguageCollection()
        {
        }

        /// <summary>
        /// Initializes a new instance of the LanguageCollection class.
        /// </summary>
        internal LanguageCollection(LanguageCollection languages)
        {
            // Copies each language into a new Language, so changing flags on the copy leaves the
            // source alone; Add still drops duplicate codes.
            foreach (Language language in languages)
            {
                Add(new Language(language));
            }
        }

        /// <summary>
        /// Gets the set of active language codes.
        /// </summary>
        public Language[] ActiveLanguages
        {
            get
            {
                return _languages
                    .Where(l => l.IsActive == true)
                    .ToArray();
            }

            internal set
            {
                // Every language is made inactive first, so the active set becomes exactly the
                // given codes, and null leaves none active. An unknown code throws after the codes
                // before it in the array have already been activated.
                _languages.ForEach(l => l.IsActive = false);

                if (value != null)
                {
                    Language language;

                    foreach (Language code in value)
                    {
                        language = Lookup(code.Code);

                        if (language == null)
                        {
                            throw new Exception(string.Format("The specified language '{0}' is not supported.", code));
                        }

                        language.IsActive = true;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the number of languages in the collection.
        /// </summary>
        public int Count
        {
            get { return _languages.Count; }
        }

        /// <summary>
        /// Gets or sets the default language.
        /// </summary>
        public Language DefaultLanguage
        {
            get
            {
                return _languages.FirstOrDefault(l => l.IsDefault == true);
            }

            set
            {
                // Null and codes not in the collection throw before any flag changes, so a failed
                // set keeps the current default.
                if (value == null)
                {
                    throw new Exception("A language must be specified.");
                }

                if (Lookup(value.Code) == null)
                {
                    throw new Exception(string.Format("The specified language '{0}' is not supported.", value.Code));
                }

                // Clears every default flag, then sets it on the stored language with that code,
                // so exactly one default remains. For example, setting "sv" when "en" was the
                // default moves the flag from "en" to "sv".
                _languages.ForEach(l => l.IsDefault = false);
                Lookup(value.Code).IsDefault = true;
            }
        }

        /// <summary>
        /// Gets the set of inactive language codes.
        /// </summary>
        public string[] InactiveLanguages
        {
            get
            {
                // Unlike ActiveLanguages, this returns codes rather than Language objects.
                return _languages
                    .Where(l => l.IsActive == false)
                    .Select(l => l.Code)
                    .ToArray();
            }
        }

        /// <summary>
        /// Gets the template for the collection of Xml elements.
        /// </summary>
        public XElement[] Xml
        {
            get
            {
                List<XElement> xml = new List<XElement>();

                foreach (Language language in _languages)
                {
                    xml.Add(language.Xml);
                }

                return xml.ToArray();
            }
        }

        /// <summary>
        /// Adds the specified language to the collection.
        /// </summary>
        internal void Add(Language language)
        {
            // Null and languages whose code already exists are ignored. A second default is
            // demoted by clearing IsDefault on the passed-in object itself, so the first default
            // added wins.
            if (language != null && Lookup(language.Code) == null)
            {
                if (language.IsDefault == true && (DefaultLanguage != null && !DefaultLanguage.Equals(language)))
                {
                    language.IsDefault = false;
                }

                _languages.Add(language);
            }
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        public IEnumerator<Language> GetEnumerator()
        {
            return _languages.GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _languages.GetEnumerator();
        }

        /// <summary>
        /// Gets the language which corresponds to the specified key.
        /// </summary>
        public Language Lookup(object key)
        {
            Language language = null;

            if (key != null)
            {
                // Matches key.ToString() to codes ignoring case with invariant rules;
                // SingleOrDefault would throw on two matches, which Add prevents.
                language = _languages.SingleOrDefault(l => string.Compare(l.Code, key.ToString(), StringComparison.InvariantCultureIgnoreCase) == 0);
            }

            return language;
        }

        /// <summary>
        /// Returns whether this collection matches the specified collection.
        /// </summary>
        public bool Matches(LanguageCollection languages)
        {
            // Only languages in the argument are checked, so extra languages here do not prevent a
            // match, and an empty argument always matches.
            foreach (Language language in languages)
            {
                // The Language object itself is passed as the key, so the match uses its
                // ToString() text.
                Language myLanguage = Lookup(language);

                if (myLanguage == null)
                {
                    return false;
                }

                if (myLanguage.IsActive != language.IsActive)
                {
                    return false;
                }

                if (myLanguage.IsDefault != language.IsDefault)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the collection as an array.
        /// </summary>
        public Language[] ToArray()
        {
            return _languages.ToArray();
        }
    }
}
