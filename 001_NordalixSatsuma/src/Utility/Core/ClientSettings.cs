/*
 * Holds the shared ISettings store used across the library, for example by DialogUtility. The
 * getter creates a RegistrySettings on first use, and setting null makes the next read create a
 * new one.
 */
namespace Nordalix.Satsuma.Utility.Core
{
    internal static class ClientSettings
    {
        #region Static Fields (1) 

        private static ISettings _settings;

        #endregion Static Fields 

        #region Static Properties (1) 

        public static ISettings Settings
        {
            get
            {
                if (_settings == null)
                {
                    _settings = new RegistrySettings();
                }
                return _settings;
            }
            set
            {
                _settings = value;
            }
        }
        #endregion Static Properties 
    }
}
