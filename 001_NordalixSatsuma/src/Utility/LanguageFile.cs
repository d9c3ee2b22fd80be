/*
 * Looks up localized strings in an XML resource bundle organized by application, optional section,
 * resource id and locale. The document comes from a file or is passed in; without it, every lookup
 * returns its fallback. The Language getter resolves the language lazily: a requested language is
 * used only if the bundle lists it under its locales, otherwise the bundle's default locale
 * applies. GetString splits "Section.Id" keys, falls back to the id itself, and substitutes
 * numbered placeholders.
 */
using System.IO;
using System.Xml;

namespace Nordalix.Satsuma.Utility
{
    public class LanguageFile : ITranslation
    {
        #region Private Fields
        private XmlDocument _languageDocument;

        private string _application = string.Empty;

        private string _defaultLanguage = string.Empty;

        private string _filename = string.Empty;

        private string _language = string.Empty;

        /// <summary>
        /// The language the caller asked for. It becomes _language only once the Language getter
        /// finds it among the bundle's locales.
        /// </summary>
        private string _requestedLanguage = string.Empty;
        #endregion

        #region Public Constructors
        public LanguageFile(string filename, string application)
        {
            this.CreateDocument(filename, application, string.Empty);
        }

        public LanguageFile(string filename, string application, string language)
        {
            this.CreateDocument(filename, application, language);
        }

        public LanguageFile(XmlDocument languageDocument, string application)
        {
            _application = application;
            _languageDocument = languageDocument;
        }

        public LanguageFile(XmlDocument languageDocument, string application, string language)
        {
            _application = application;
            // Setting Language before the document is assigned works because the setter only
            // records the request; the check against the document runs later in the getter.
            this.Language = language;
            _languageDocument = languageDocument;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// The language goes straight into _requestedLanguage here, without the sv/no/en-us mapping
        /// of the Language setter. A missing file leaves _languageDocument null instead of
        /// throwing.
        /// </summary>
        private void CreateDocument(string filename, string application, string language)
        {
            _filename = filename;
            _application = application;
            _requestedLanguage = language;

            if (File.Exists(_filename))
            {
                _languageDocument = new XmlDocument();
                _languageDocument.Load(_filename);
            }
        }

        /// <summary>
        /// Returns the value of the first node xpath matches, which is the attribute value or text
        /// node content for the paths used here. It returns empty when there is no document or no
        /// match.
        /// </summary>
        private string GetNodeValue(string xpath)
        {
            if (_languageDocument == null)
                return string.Empty;

            XmlNode node = _languageDocument.SelectSingleNode(xpath);
            if (node != null)
                return node.Value;

            return string.Empty;
        }
        private string GetNodeValue(string section, string id, string defaultValue)
        {
            XmlNode node = null;

            if (_languageDocument != null)
            {
                string path = "/resourcebundle/application[@id='{0}']/section[@id='{1}']/resource[@id='{2}']/string[@locale='{3}']/text()";

                if (!string.IsNullOrEmpty(Language))
                    node = _languageDocument.SelectSingleNode(string.Format(path, _application, section, id, Language));
            }

            if (node != null)
                return node.Value;

            return defaultValue;
        }

        private string GetNodeValue(string id, string defaultValue)
        {
            XmlNode node = null;

            if (_languageDocument != null)
            {
                string path = "/resourcebundle/application[@id='{0}']/resource[@id='{1}']/string[@locale='{2}']/text()";

                if (!string.IsNullOrEmpty(Language))
                    node = _languageDocument.SelectSingleNode(string.Format(path, _application, id, Language));
            }

            if (node != null)
                return node.Value;

            return defaultValue;
        }
        #endregion

        #region Public Properties
        public string Application
        {
            get { return _application; }
        }

        public string DefaultLanguage 
        {
            get
            {
                // Get the default language.
                if (string.IsNullOrEmpty(_defaultLanguage) && _languageDocument != null)
                    _defaultLanguage = GetNodeValue("/resourcebundle/locales/@default");
                
                return _defaultLanguage;
            }
        }

        public string Language 
        {
            get
            {
                // Get the language.
                // Validate the language
                // If the language doesn't exists, use default. 
                if (string.IsNullOrWhiteSpace(_language))
                {
                    // The requested language counts only if a locale element with that id has
                    // non-blank text. A match is cached in _language, while the default fallback
                    // is never stored there.
                    if (!string.IsNullOrWhiteSpace(_requestedLanguage) && !string.IsNullOrWhiteSpace(GetNodeValue(string.Format("/resourcebundle/locales/locale[@id='{0}']/text()", _requestedLanguage))))
                    {
                        _language = _requestedLanguage;
                    }

                    if (string.IsNullOrWhiteSpace(_language))
                    {
                        return DefaultLanguage;
                    }
                }

                return _language; 
            }
            set
            {
                if (!string.IsNullOrWhiteSpace(value) && _requestedLanguage != value)
                {
                    _language = string.Empty;
                    // Only "sv" and "no", in any case, are kept. Any other non-blank value becomes
                    // "en-us", so setting "de" requests en-us. Clearing _language makes the getter
                    // check the new request.
                    if (value.ToLower() == "sv" || value.ToLower() == "no")
                    {
                        _requestedLanguage = value;
                    }
                    else 
                    {
                        _requestedLanguage = "en-us";    
                    }
                }
            }
        }
        #endregion

        #region Public Methods
        public string GetString(string key)
        {
            string[] names = key.Split('.');
            string section = "";
            string keyStr = "";

            // Exactly two parts mean section and id. Otherwise the first part is used without a
            // section, so "a.b.c" looks up id "a". The id is also the fallback text: a missing
            // "Error.FileDoesNotExist" returns "FileDoesNotExist".
            if (names.Length == 2)
            {
                section = names[0];
                keyStr = names[1];
            }
            else 
            {
                keyStr = names[0];
            }

            if (section.Length > 0)
                return GetNodeValue(section, keyStr, keyStr);
            else
                return GetNodeValue(keyStr, keyStr);
        }

        public string GetString(string key, params string[] values)
        {
            // Replace all the values and return it.
            string str = GetString(key);
            if (values != null)
            {
                int i = 0;
                int j = 1;
                // Replaces %1 with values[0], %2 with values[1] and so on. For example, "File %1
                // not found" with "a.ini" gives "File a.ini not found".
                while (i < values.Length)
                {
                    str = str.Replace(string.Format("%{0}", j.ToString()), values[i]);
                    ++i;
                    ++j;
                }
            }
            return str;
        }
        #endregion
    }
}
