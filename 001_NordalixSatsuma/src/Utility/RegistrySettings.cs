/*
 * Reads and writes typed settings under a registry key and sub key path, with optional section
 * names appended as further sub keys. Reads go through GetRegistryValue and writes through
 * SetRegistryValue; both build the path, open the key, and close it again in a finally block.
 * Without a root key or sub key path, as after the internal constructor, reads return their
 * default and writes do nothing.
 */
using Microsoft.Win32;
using System;
using System.IO;

namespace Nordalix.Satsuma.Utility
{
    public class RegistrySettings : ISettings
    {
        #region Private Fields
        private RegistryKey _key;

        private string _subKey = string.Empty;
        #endregion

        #region Internal Constructors
        internal RegistrySettings()
        {
        }

        public RegistrySettings(RegistryKey key, string subKey)
        {
            _key = key;
            _subKey = subKey;
        }
        #endregion

        #region Public Methods

        public string GetValue(string name, string defaultValue)
        {
            return GetRegistryValue(name, defaultValue).ToString();
        }

        public string GetValue(string name, string defaultValue, params string[] sections)
        {
            return GetRegistryValue(name, defaultValue, sections).ToString();
        }

        public int GetValue(string name, int defaultValue)
        {
            int value = 0;
            // The stored value is parsed from its string form, so a DWORD 5 gives 5 and a string
            // "abc" gives defaultValue.
            if (!int.TryParse(GetRegistryValue(name, defaultValue).ToString(), out value))
                value = defaultValue;
            return value;
        }

        public int GetValue(string name, int defaultValue, params string[] sections)
        {
            int value = 0;
            if (!int.TryParse(GetRegistryValue(name, defaultValue, sections).ToString(), out value))
                value = defaultValue;
            return value;
        }

        public bool GetValue(string name, bool defaultValue)
        {
            // Booleans are read as integers and are true only for exactly 1. A stored 2 reads
            // false, and a stored string "true" fails to parse, so the default applies.
            return GetValue(name, defaultValue ? 1 : 0) == 1; 
        }

        public bool GetValue(string name, bool defaultValue, params string[] sections)
        {
            return GetValue(name, defaultValue ? 1 : 0, sections) == 1;
        }

        public object GetValue(string name, object defaultValue)
        {
            return GetRegistryValue(name, defaultValue);
        }

        public object GetValue(string name, object defaultValue, params string[] sections)
        {
            return GetRegistryValue(name, defaultValue, sections);
        }
        #endregion

        #region Private Methods
        private object GetRegistryValue(string name, object defaultValue, params string[] sections)
        {
            if (_key == null || String.IsNullOrEmpty(_subKey))
                return defaultValue;

            RegistryKey subKey = null;

            try
            {
                // Create sub key path
                string path = _subKey;
                // Sections are appended with Path.Combine, which joins with a backslash on Windows
                // as registry paths need. For example, sub key "Software\App" with sections
                // "Client" and "Ui" opens "Software\App\Client\Ui".
                if (sections != null && sections.Length > 0)
                {
                    foreach (string section in sections)
                    {
                        path = Path.Combine(path, section);
                    }
                }

                // Get the sub key.
                subKey = _key.OpenSubKey(path);

                // Get the value.
                object retVal = null;
                if (subKey != null)
                    retVal = subKey.GetValue(name, defaultValue);

                // The key is opened read-only. subKey.GetValue already returns defaultValue for a
                // missing name, and this line also covers a missing key.
                return retVal != null ? retVal : defaultValue;
            }
            finally
            {
                // Clean up.
                if (subKey != null)
                    subKey.Close();
            }
        }

        public void SetValue(string name, string value)
        {
            SetRegistryValue(name, value);
        }

        public void SetValue(string name, string value, params string[] sections)
        {
            SetRegistryValue(name, value, sections);
        }

        public void SetValue(string name, int value)
        {
            SetRegistryValue(name, value);
        }

        public void SetValue(string name, int value, params string[] sections)
        {
            SetRegistryValue(name, value, sections);
        }

        public void SetValue(string name, bool value)
        {
            // Stored as DWORD 1 or 0, which the bool GetValue overloads read back through the int
            // overloads.
            SetRegistryValue(name, value ? 1 : 0);
        }

        public void SetValue(string name, bool value, params string[] sections)
        {
            SetRegistryValue(name, value ? 1 : 0, sections);
        }

        public void SetValue(string name, object value)
        {
            SetRegistryValue(name,value);
        }

        public void SetValue(string name, object value, params string[] sections)
        {
            SetRegistryValue(name, value, sections);
        }

        /// <summary>
        /// Opens the key writable, because setting a value on a read-only key fails. A missing key
        /// is created with read-write access to its subtree.
        /// </summary>
        private void SetRegistryValue(string name, object value, params string[] sections)
        {
            if (_key == null || String.IsNullOrEmpty(_subKey))
                return;

            RegistryKey subKey = null;

            try
            {
                // Create sub key path
                string path = _subKey;
                if (sections != null && sections.Length > 0)
                {
                    foreach (string section in sections)
                    {
                        path = Path.Combine(path, section);
                    }
                }

                // Get the sub key.
                subKey = _key.OpenSubKey(path, true);

                // Create the subkey if missing.
                if (subKey == null)
                    subKey = _key.CreateSubKey(path, RegistryKeyPermissionCheck.ReadWriteSubTree);
   
                // Save the value.
                if(subKey != null)
                {
                    // int and bool values are stored as DWORD, and everything else, strings
                    // included, with the string kind. The bool SetValue overloads already pass 1
                    // or 0, so they store a DWORD.
                    RegistryValueKind kind = RegistryValueKind.String;
                    if (value.GetType() == typeof(int) || value.GetType() == typeof(bool))
                        kind = RegistryValueKind.DWord;
                    
                    subKey.SetValue(name, value, kind);
                }
            }
            finally
            {
                // Clean up.
                if (subKey != null)
                    subKey.Close();
            }
        }
        #endregion
    }
}
