/*
 * Reads and writes Windows INI files through the kernel32 profile functions, as a Config
 * implementation. Reads and writes first run Validate, so a file name must be set and the file
 * must exist. The typed Read and Write overloads convert to and from the string overloads, storing
 * booleans as "1" and "0". String writes happen only when the value changes and then set the
 * inherited _modified flag. Refresh lets subclasses react through IniFileRefreshed.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

using Nordalix.Satsuma.Client;
using Nordalix.Satsuma.Utility.Core;

namespace Nordalix.Satsuma.Utility
{
    public class IniFile: Config
    {
        #region Private DllImports
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileSection")]
        private static extern int GetPrivateProfileSection(string section, IntPtr lpReturnedString, int size, string fileName);

        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string fileName);

        [DllImport("kernel32.dll", EntryPoint = "WritePrivateProfileString")]
        private static extern bool WritePrivateProfileString(string lpAppName, string lpKeyName, string lpString, string lpFileName);
        #endregion

        /// <summary>
        /// Empty until a constructor or FileName sets it; Validate rejects the empty value.
        /// </summary>
        protected string _filename = "";

        #region Public Constructors

        public IniFile()
        {
        }

        public IniFile(string filename)
        {
            if(!File.Exists(filename))
                throw new Exception(LanguageBundle.GetString("Error.FileDoesNotExist", filename));

            _filename = filename;
        }
        #endregion

        #region Public Properties
        public string FileName
        {
            get
            {
                return _filename;
            }
            set
            {
                // The file must exist.
                if(!File.Exists(value))
                    throw new Exception(LanguageBundle.GetString("Error.FileDoesNotExist", value));

                _filename = value;
            }
        }
        #endregion

        #region Protected Event Methods
        /// <summary>
        /// Hook called at the end of Refresh, after base.Refresh. It is empty here so subclasses
        /// can override it.
        /// </summary>
        protected virtual void IniFileRefreshed()
        {
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Returns the section's entries as "key=value" strings. The API fills the 32767-byte
        /// buffer with entries separated by null characters, and the split turns them into an
        /// array. A missing or empty section returns an empty array.
        /// </summary>
        public string[] ReadSection(string section)
        {
            Validate();

            string returnString = String.Empty;
            IntPtr pReturnedString = Marshal.AllocCoTaskMem(32767);
            try
            {
                int bytesReturned = GetPrivateProfileSection(section, pReturnedString, 32767, _filename);
                if (bytesReturned > 0)
                    returnString = Marshal.PtrToStringAnsi(pReturnedString, bytesReturned);
            }
            finally
            {
                Marshal.FreeCoTaskMem(pReturnedString);
            }
            return returnString.ToString().Split(new string[] { "\0" }, StringSplitOptions.RemoveEmptyEntries);
        }

        public override bool Read(string section, string key, bool defaultValue)
        {
            try
            {
                string returnStr = Read(section, key, (defaultValue ? "1" : "0"));
                
                // Accepts 1, true, 0 or false in any case. Other text such as "yes" falls back to
                // defaultValue, and so does any exception from the string read.
                if (string.Compare(returnStr, "1", true) == 0 || string.Compare(returnStr, "true", true) == 0)
                    return true;
                else if (string.Compare(returnStr, "0", true) == 0 || string.Compare(returnStr, "false", true) == 0)
                    return false;
                else
                    return defaultValue;
            }
            catch
            {
                return defaultValue;
            }
        }

        public override int Read(string section, string key, int defaultValue)
        {
            try
            {
                // Text that is not an integer, for example "12a", throws in Convert.ToInt32 and
                // yields defaultValue.
                return Convert.ToInt32(Read(section, key, defaultValue.ToString()));
            }
            catch
            {
                return defaultValue;
            }
        }

        public override string Read(string section, string key, string defaultValue)
        {
            Validate();
            
            // Tha initial size of the return buffer.
            int INI_CAPACITY = 1024;

            // Get the string buffer.
            StringBuilder st = new StringBuilder(INI_CAPACITY);

            // Retrieve the value.
            GetPrivateProfileString(section, key, defaultValue, st, INI_CAPACITY, _filename);
            // The API copies def into the buffer when the key is missing. An empty result,
            // including a key present with an empty value, also returns defaultValue.
            if(!string.IsNullOrEmpty(st.ToString()))
                return st.ToString();
            else
                return defaultValue;
        }

        public override void Refresh()
        {
            if(!File.Exists(_filename))
                throw new Exception(LanguageBundle.GetString("Error.FileDoesNotExist", _filename));

            // Refresh the cache.
            base.Refresh();

            // Raise the changed event.
            IniFileRefreshed();
        }

        /// <summary>
        /// Called before every API access. Unlike the constructor and FileName checks, its messages
        /// are fixed English text rather than LanguageBundle strings.
        /// </summary>
        protected void Validate()
        {
            if(_filename.Length == 0)
                throw new Exception("No configuration file has been specified.");
            
            if(!File.Exists(_filename))
                throw new Exception(string.Format("The specified file [{0}] does not exists or is not available.", _filename));               
        }

        public override void Write(string section, string key, bool value)
        {
            Write(section, key, value ? "1" : "0");
        }

        public override void Write(string section, string key, int value)
        {
            Write(section, key, value.ToString());
        }

        /// <summary>
        /// Compares ordinally and case-sensitively against the current value, read with an empty
        /// default. Writing "Yes" over "yes" therefore writes, while writing an empty string to a
        /// missing key is skipped because both read as empty.
        /// </summary>
        public override void Write(string section, string key, string value)
        {
            Validate();
            
            // Write to the ini file if the value differs.
            if(string.Compare(Read(section, key, ""), value, false) != 0)
            {
                WritePrivateProfileString(section, key, value, _filename);
                _modified = true;
            }
        }
        #endregion
    }
}
