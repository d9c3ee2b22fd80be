/*
 * Looks up display texts in one process-wide translator, loaded from a "translation" folder next
 * to the add-in assembly. Until Initialize has created it, every lookup returns its key unchanged,
 * so callers always get a string back. LoadString keys have the form "Section.Key" and can carry
 * up to five placeholders, %1 to %5.
 */
using System.Reflection;
using System.IO;
using Lime;
using Nordalix.Translation;

namespace Telavox.Utils
{
    internal static class AddinLocalizer
    {

        static ITranslator _translator;

        public static string GetString(string id, string section)
        {
            return id.Length > 0 && _translator != null ? _translator.GetString(string.Format("{0}.{1}", section, id)) : id;
        }

        public static void Terminate()
        {
        }

        /// <summary>
        /// Only the first call loads anything, so a later call with another locale is ignored.
        /// </summary>
        public static void Initialize(string locale)
        {
            // Return if the translator has been initialized
            if (_translator != null)
            {
                return;
            }

            // If the assembly directory cannot be found, this becomes the relative path
            // "translation".
            string baseDir = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? "", "translation");

            _translator = new Translator
            {
                BaseDirectory = baseDir
            };

            _translator.Load("Telavox", locale);
        }

        public static string LoadString(string sKey)
        {
            return LoadString(sKey, "", "", "", "", "");
        }

        public static string LoadString(string sKey, string p1)
        {
            return LoadString(sKey, p1, "", "", "", "");
        }

        public static string LoadString(string sKey, string p1, string p2)
        {
            return LoadString(sKey, p1, p2, "", "", "");
        }

        public static string LoadString(string sKey, string p1, string p2, string p3)
        {
            return LoadString(sKey, p1, p2, p3, "", "");
        }

        public static string LoadString(string sKey, string p1, string p2, string p3, string p4)
        {
            return LoadString(sKey, p1, p2, p3, p4, "");
        }

        public static string LoadString(string sKey, string p1, string p2, string p3, string p4, string p5)
        {
            string section = "";
            string key;

            if (_translator == null)
            {
                return sKey;
            }

            // Parse key
            string[] splitKey = sKey.Split(new char[] { '.' });

            // Exactly two parts are read as section and key, so "Button.Logout" looks up
            // "Button.Logout"; any other count uses only the first part with an empty section, so
            // "A.B.C" looks up ".A".
            if(splitKey.Length == 2) {
                section = splitKey[0];
                key = splitKey[1];
            } else {
                key = splitKey[0];
            }

            string retVal = _translator.GetString(string.Format("{0}.{1}", section, key)) ?? sKey;

            // Placeholders are replaced in order, so text inserted for %1 that itself contains %2
            // is replaced by p2 as well; unused placeholders become empty because the shorter
            // overloads pass "".
            retVal = retVal.Replace("%1", p1);
            retVal = retVal.Replace("%2", p2);
            retVal = retVal.Replace("%3", p3);
            retVal = retVal.Replace("%4", p4);
            retVal = retVal.Replace("%5", p5);
            return retVal;
        }
    }
}
