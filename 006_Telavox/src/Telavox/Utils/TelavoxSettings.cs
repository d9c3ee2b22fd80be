/*
 * Persists the mobile-callout flag in the add-in's own section of the host settings. The options
 * tab and the API client are both given the same instance, so both work from this one stored value
 * across sessions.
 */
using System.Security.Cryptography;
using Lime;

namespace Telavox.Utils
{
    public class TelavoxSettings
    {
        private Application _application;

        public TelavoxSettings(Application application)
        {
            _application = application;
        }

        /// <summary>
        /// A missing entry reads as false, and writes store 1 or 0 rather than a boolean.
        /// </summary>
        public bool UseMobileCallouts
        {
            get
            {
                return _application.Settings.Item("TelavoxAddin").Read("UseMobileCallouts", false);
            }
            set
            {
                if (value == true)
                {
                    _application.Settings.Item("TelavoxAddin").Write("UseMobileCallouts", 1);
                }
                else
                {
                    _application.Settings.Item("TelavoxAddin").Write("UseMobileCallouts", 0);
                }
            }
        }

        /// <summary>
        /// Reads a text entry of the add-in's section; a missing entry reads as the default.
        /// </summary>
        public string Read(string name, string defaultValue)
        {
            return _application.Settings.Item("TelavoxAddin").Read(name, defaultValue);
        }

    }

}
