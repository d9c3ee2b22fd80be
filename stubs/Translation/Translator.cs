/*
 * Stand-in for the maker's translation library Nordalix.Translation, which no registry serves; it has
 * only the members the Telavox add-in calls. Load reads "<BaseDirectory>/<name>.xml", a resource
 * bundle of texts by section and key with one string per locale, and GetString gives the text of
 * "Section.Key", or null for a key the file lacks.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Nordalix.Translation
{
    public interface ITranslator
    {
        string GetString(string key);

        void Load(string name, string locale);
    }

    public class Translator : ITranslator
    {
        private readonly Dictionary<string, string> _strings = new Dictionary<string, string>();

        public string BaseDirectory { get; set; }

        /// <summary>
        /// Takes each text in the locale asked for, else in its language ("sv" for "sv-SE"), else
        /// the first one given. A missing file leaves every key without a text.
        /// </summary>
        public void Load(string name, string locale)
        {
            var path = Path.Combine(BaseDirectory ?? "", name + ".xml");
            var language = (locale ?? "").Split('-')[0];
            _strings.Clear();
            if (!File.Exists(path))
                return;

            foreach (var section in XDocument.Load(path).Root.Elements("section"))
            {
                foreach (var resource in section.Elements("resource"))
                {
                    var texts = resource.Elements("string").ToList();
                    var text = texts.FirstOrDefault(t => Is(t, locale)) ?? texts.FirstOrDefault(t => Is(t, language)) ?? texts.FirstOrDefault();
                    if (text != null)
                        _strings[(string)section.Attribute("id") + "." + (string)resource.Attribute("id")] = text.Value;
                }
            }
        }

        public string GetString(string key)
        {
            string text;
            return _strings.TryGetValue(key, out text) ? text : null;
        }

        private static bool Is(XElement text, string locale)
        {
            return string.Equals((string)text.Attribute("locale"), locale, System.StringComparison.OrdinalIgnoreCase);
        }
    }
}
