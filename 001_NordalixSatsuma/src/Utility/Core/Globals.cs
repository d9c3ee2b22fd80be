/*
 * Small string helpers for display: formatting a 10-digit organization number, reading string
 * resources with a fallback, numeric checks, and joining address parts into one or two lines. The
 * address helpers trim every part and leave out empty ones.
 */
using System;
using System.Resources;

namespace Nordalix.Satsuma.Utility.Core
{
    internal static class Globals
    {
        /// <summary>
        /// Formats the supplied organization number.
        /// </summary>
        public static string FormatCompanyNumber(string number)
        {
            // Only a 10-character all-digit string is split: "1234567890" becomes "123456-7890";
            // anything else, including an already hyphenated number, is returned unchanged.
            if (number.Length == 10 && IsNumeric(number))
            {
                return string.Format("{0}-{1}", number.Substring(0, 6), number.Substring(6));
            }
            return number;
        }

        /// <summary>
        /// Returns the string value of the resource represented by the supplied name. If the object is null, the supplied default value is returned. 
        /// </summary>
        public static string GetResource(string name, string defaultvalue)
        {
            // A manager is built on every call over the assembly's Properties.Resources; a missing
            // name gives the default, and a non-string resource is returned through ToString.
            ResourceManager manager = new ResourceManager(typeof(Nordalix.Satsuma.Properties.Resources));
            object value = manager.GetObject(name);
            if (value == null)
            {
                return defaultvalue;
            }
            return value.ToString();
        }

        /// <summary>
        /// Indicates whether the specified string is an alpha string or not.
        /// </summary>
        public static bool IsAlpha(string value)
        {
            // Means only "not a whole number": "12a" and an empty string both count as alpha.
            return IsNumeric(value) == false;
        }

        /// <summary>
        /// Indicates whether the specified string is a numeric string or not.
        /// </summary>
        public static bool IsNumeric(string value)
        {
            ulong number = 0;
            // Accepts non-negative whole numbers that fit in a ulong; "12.5", "-3" and an empty
            // string give false.
            return ulong.TryParse(value, out number);
        }

        /// <summary>
        /// Makes a multiline address.
        /// </summary>
        public static string MultiLineAddress(string address, string zipCode, string city, bool keepLines)
        {
            string addr = address.Trim();
            // Trimming after joining removes the space when either part is empty: zip "" and city
            // "Town" give "Town".
            string zip = string.Format("{0} {1}", zipCode.Trim(), city.Trim()).Trim();

            // keepLines forces two lines even when one part is empty, so an empty address gives a
            // line break followed by "Town".
            if ((addr.Length > 0 && zip.Length > 0) | keepLines)
            {
                return string.Format("{0}\n{1}", addr, zip);
            }
            else
            {
                if (addr.Length > 0)
                {
                    return addr;
                }
                if (zip.Length > 0)
                {
                    return zip;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Makes a one-line string of the supplied address.
        /// </summary>
        public static string OneLineAddress(string address, string zipCode, string city)
        {
            string separator = ", ";
            string addr = address.Trim();
            string zip = string.Format("{0} {1}", zipCode.Trim(), city.Trim()).Trim();

            // The separator is used only when both parts exist; for example "Main St 1" with "123
            // 45 Town" gives "Main St 1, 123 45 Town".
            if (addr.Length > 0 && zip.Length > 0)
            {
                return string.Format("{0}{1}{2}", addr, separator, zip);
            }
            else
            {
                if (addr.Length > 0)
                {
                    return addr;
                }
                if (zip.Length > 0)
                {
                    return zip;
                }
                return string.Empty;
            }
        }
    }
}
