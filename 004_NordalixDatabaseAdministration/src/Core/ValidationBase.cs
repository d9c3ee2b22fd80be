/*
 * Case-insensitive helpers that test whether any locale string or plain string in a set matches a
 * given value.
 */
using System.Linq;

namespace Nordalix.Database.Administration.Core
{
    public class ValidationBase
    {
        public bool AnyLocaleStringContains(ILocaleString[] localeStrings, Language[] languages, string value)
        {
            // A null or empty set of locale strings or languages returns false before any
            // comparison is made.
            if (localeStrings == null || localeStrings.Length == 0)
            {
                return false;
            }

            if (languages == null || languages.Length == 0)
            {
                return false;
            }

            // Each locale string decides through its own ContainsString whether the value appears
            // in any of the given languages.
            return localeStrings.Any(l => l.ContainsString(languages, value));
        }

        public bool AnyLocaleStringContains(ILocaleString[] localeStrings, string[] languages, string value)
        {
            if (localeStrings == null || localeStrings.Length == 0)
            {
                return false;
            }

            if (languages == null || languages.Length == 0)
            {
                return false;
            }

            return localeStrings.Any(l => l.ContainsString(languages, value));
        }

        public bool AnyLocaleStringContains(ILocaleString[] localeStrings, string language, string value)
        {
            if (localeStrings == null || localeStrings.Length == 0)
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(language))
            {
                return false;
            }

            // Compares each string's text for the one language using current-culture rules that
            // ignore case, so "Sales" matches "sales".
            return localeStrings.Any(l => string.Compare(l.GetString(language), value, System.StringComparison.CurrentCultureIgnoreCase) == 0);
        }

        public bool AnyStringsEquals(string[] stringsa, string[] stringsb)
        {
            // True when any element of one array equals any element of the other, ignoring case;
            // for example {"Name","Id"} against {"id"} is true. There are no null checks, so a
            // null array throws from Any.
            return stringsa.Any(sa => stringsb.Any(sb => string.Compare(sb, sa, System.StringComparison.CurrentCultureIgnoreCase) == 0));
        }

        public bool AnyStringsEquals(string[] stringsa, string stringb)
        {
            return stringsa.Any(sa => string.Compare(sa, stringb, System.StringComparison.CurrentCultureIgnoreCase) == 0);
        }
    }
}
