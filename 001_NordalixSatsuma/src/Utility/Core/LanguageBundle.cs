/*
 * Static access point for translated strings. The first read of LanguageFile builds a LanguageFile
 * from the XML string resource named Satsuma, with an empty language. Later Initialize calls only
 * switch the language on that same object. GetString passes lookups to it, and XmlIniFile uses it
 * for its error messages.
 */
namespace Nordalix.Satsuma.Utility.Core
{
    using System.Text;
    using System.Xml;

    /// <summary>
    /// Provides an interface for the linguistic resource bundle.
    /// </summary>
    public static class LanguageBundle
    {
        /// <summary>
        /// Setting this to null makes the next LanguageFile read rebuild it from the resource.
        /// </summary>
        static ITranslation _resourceBundle = null;

        /// <summary>
        /// Gets or sets the language file to use for language retrieval.
        /// </summary>
        public static ITranslation LanguageFile
        {
            get
            {
                if (_resourceBundle == null)
                {
                    Initialize(string.Empty);
                }
                return _resourceBundle;
            }
            set
            {
                _resourceBundle = value;
            }
        }

        /// <summary>
        /// Returns a string value identified by the supplied string identifier.
        /// If the string cannot be found the key is returned.
        /// </summary>
        public static string GetString(string key)
        {
            if (LanguageFile == null)
            {
                return key;
            }
            return LanguageFile.GetString(key);
        }

        /// <summary>
        /// Returns a sprintf string value identified by the supplied string identifier.
        /// If the string cannot be found the key is returned.
        /// </summary>
        public static string GetString(string key, params string[] values)
        {
            if (LanguageFile == null)
            {
                return key;
            }
            return LanguageFile.GetString(key, values);
        }

        /// <summary>
        /// Initializes the ResourceBundle with the specified language.
        /// </summary>
        public static void Initialize(string language)
        {
            if (_resourceBundle == null)
            {
                XmlDocument doc = new XmlDocument();
                // GetResource returns an empty string when the resource is missing, and LoadXml
                // then throws.
                doc.LoadXml(Globals.GetResource("Satsuma", string.Empty));
                _resourceBundle = new LanguageFile(doc, "Satsuma", language);
            }
            else
            {
                // Reuses the loaded translations rather than parsing the resource again.
                _resourceBundle.Language = language;
            }
        }
    }
}
