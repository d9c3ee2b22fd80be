/*
 * Keeps key/value settings in an XML file laid out as a file root that holds section elements,
 * each with a name attribute. Each section holds value elements with key and value attributes. The
 * file named by the constructor or by FileName must already exist: Validate throws otherwise, and
 * it loads the document on first use. After that, all reads and writes work on the in-memory copy.
 * GetSection and GetValue find nodes by XPath and create them on demand for writes. With AutoSave
 * on, which is the default, every change that alters the document is written straight back to
 * disk; otherwise Save must be called.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;

using Nordalix.Satsuma.Utility.Core;

namespace Nordalix.Satsuma.Utility
{
    /// <summary>
    /// An implementation of a configuration ini file in xml format.
    /// </summary>
    public class XmlIniFile
    {
        /// <summary>
        /// When true, Write and RemoveValue call Save after each change that alters the document.
        /// </summary>
        private bool _autoSave = true;
        private string _filename = string.Empty;
        private bool _modified = false;
        /// <summary>
        /// Null until Validate or Refresh loads the file; later reads reuse this copy rather than
        /// going back to disk.
        /// </summary>
        private XmlDocument _file = null;

        //## CONSTRUCTORS (2) 

        /// <summary>
        /// Initializes a new instance of the XmlIniFile class. 
        /// </summary>
        public XmlIniFile()
        {
        }

        /// <summary>
        /// Initializes a new instance of the XmlIniFile class. 
        /// </summary>
        public XmlIniFile(string filename)
        {
            _filename = filename;
        }

        //## PRIVATE METHODS (1) 

        /// <summary>
        /// Creates a new, empty xml ini document in memory.
        /// </summary>
        private void Create()
        {
            _file = new XmlDocument();
            // The root element is named file, matching the /file/... paths that the lookups use.
            _file.LoadXml("<?xml version=\"1.0\" encoding=\"utf-16\"?><file/>");
        }

        //## PROTECTED METHODS (3) 

        /// <summary>
        /// Returns an XmlElement that represents the given section.
        /// </summary>
        /// <param name="section">The section name to get.</param>
        /// <param name="create">Determines if the section should be created if it is missing.</param>
        protected XmlElement GetSection(string section, bool create)
        {
            Validate();
            // Section lookups match the name attribute exactly; if several sections share a name,
            // the first in document order is used.
            XmlElement e = _file.SelectSingleNode(string.Format("/file/section[@name='{0}']", section)) as XmlElement;
            if (e == null)
            {
                if (create)
                {
                    e = _file.CreateElement("section");
                    e.SetAttribute("name", section);
                    // New sections go at the end of the root; the change stays in memory until
                    // Save.
                    _file.DocumentElement.AppendChild(e);
                }
            }
            return e;
        }

        /// <summary>
        /// Returns an XmlElement that represents the given value with the given key.
        /// </summary>
        /// <param name="section">The section the value is in.</param>
        /// <param name="key">A key which will be used to identify the value.</param>
        /// <param name="create">Determines if the value should be created if it is missing.</param>
        protected XmlElement GetValue(string section, string key, bool create)
        {
            XmlElement e = null;
            // Passing create through means a read-only lookup never adds an empty section as a
            // side effect.
            XmlElement p = GetSection(section, create);
            if (p != null)
            {
                // The same first-match rule as for sections applies: only the first value element
                // with this key is seen.
                e = p.SelectSingleNode(string.Format("./value[@key='{0}']", key)) as XmlElement;
                if (e == null)
                {
                    if (create)
                    {
                        e = _file.CreateElement("value");
                        e.SetAttribute("key", key);
                        p.AppendChild(e);
                    }
                }
            }
            return e;
        }

        /// <summary>
        /// Checks that everything is ok.
        /// </summary>
        protected virtual void Validate()
        {
            // The name is checked before the disk, so an unset name gives its own message instead
            // of a file-not-found one.
            if (_filename.Length == 0)
            {
                throw new System.Exception(LanguageBundle.GetString("IniFile.FileNoteSpecified"));
            }
            if (!File.Exists(_filename))
            {
                throw new System.Exception(LanguageBundle.GetString("IniFile.FileDoesNotExist", _filename));
            }
            // Loads only once; if the file changes on disk afterwards, Refresh is needed to see
            // it.
            if (_file == null)
            {
                _file = new XmlDocument();
                _file.Load(_filename);
            }
        }

        //## PUBLIC METHODS (9) 

        /// <summary>
        /// Returns an bool value from the given section and key. If there is no value the defaultValue is returned.
        /// </summary>
        /// <param name="section">The section the key is in.</param>
        /// <param name="key">The key the value is in.</param>
        /// <param name="defaultValue">A default value which will be returned if the value doesnt exist.</param>
        public bool Read(string section, string key, bool defaultValue)
        {
            try
            {
                // The default goes down as "1" or "0", so a missing key comes back as that text
                // and maps to defaultValue.
                string q = Read(section, key, ((defaultValue) ? "1" : "0"));
                if (string.Compare(q, "1", true) == 0)
                {
                    return true;
                }
                if (string.Compare(q, "true", true) == 0)
                {
                    return true;
                }
                if (string.Compare(q, "0", true) == 0)
                {
                    return false;
                }
                if (string.Compare(q, "false", true) == 0)
                {
                    return false;
                }
                // Any other text, such as "yes", falls back to defaultValue rather than throwing.
                return defaultValue;
            }
            catch
            {
                // Errors such as a missing file from Validate are swallowed here, unlike in the
                // int and string readers, which let them through.
                return defaultValue;
            }
        }

        /// <summary>
        /// Returns an integer value from the given section and key.
        /// </summary>
        /// <param name="section">The section the key is in.</param>
        /// <param name="key">The key the value is in.</param>
        /// <param name="defaultValue">A default value which will be returned if the value does not exist.</param>
        public int Read(string section, string key, int defaultValue)
        {
            // A missing key returns the default's own text, which parses back to defaultValue;
            // stored text like "abc" also yields defaultValue.
            string v = Read(section, key, defaultValue.ToString());
            int result = 0;
            if (!int.TryParse(v, out result))
            {
                result = defaultValue;
            }
            return result;
        }

        /// <summary>
        /// Returns the string value from the given section and key.
        /// </summary>
        public string Read(string section, string key, string defaultValue)
        {
            this.Validate();
            // Selects the value attribute itself, so node.Value is the stored text; a missing
            // section, key or attribute all give null here.
            XmlNode node = _file.SelectSingleNode(string.Format("/file/section[@name='{0}']/value[@key='{1}']/@value", section, key));
            if (node != null)
            {
                // A value element whose value attribute is empty counts as absent.
                if (string.IsNullOrEmpty(node.Value))
                {
                    return defaultValue;
                }
                return node.Value;
            }
            return defaultValue;
        }

        /// <summary>
        /// Refreshes the contents of the file from disk.
        /// </summary>
        public void Refresh()
        {
            if (!File.Exists(_filename))
            {
                throw new System.Exception(LanguageBundle.GetString("Error.FileDoesNotExist", _filename));
            }
            if (_file == null)
            {
                _file = new XmlDocument();
            }
            // Reloads over the existing object, so any changes not yet saved are lost.
            _file.Load(_filename);
        }

        /// <summary>
        /// Removes the given value from the given section.
        /// </summary>
        /// <param name="section">The section the key is in.</param>
        /// <param name="key">The key the value is in.</param>
        public void RemoveValue(string section, string key)
        {
            XmlElement sec = GetSection(section, false);
            if (sec != null)
            {
                // Without a matching section nothing is created and nothing is saved.
                XmlNode val = sec.SelectSingleNode(string.Format("./value[@key='{0}']", key));
                if (val != null)
                {
                    sec.RemoveChild(val);
                    if (_autoSave)
                    {
                        Save();
                    }
                }
            }
        }

        /// <summary>
        /// Saves the content in the file. 
        /// </summary>
        public void Save()
        {
            Validate();
            // Writes the whole document; Modified is not cleared here, and callers reset it
            // through the property.
            _file.Save(_filename);
        }

        /// <summary>
        /// Store a boolean value in the given section and key.
        /// </summary>
        /// <param name="section">The section to store the value in.</param>
        /// <param name="key">The key the value will be stored as.</param>
        /// <param name="value">The boolean value to store in the file.</param>
        public void Write(string section, string key, bool value)
        {
            // Stored as "1" or "0", both of which the bool reader accepts.
            Write(section, key, ((value) ? "1" : "0"));
        }

        /// <summary>
        /// Store a integer value in the given section and key.
        /// </summary>
        /// <param name="section">The section to store the value in.</param>
        /// <param name="key">The key the value will be stored as.</param>
        /// <param name="value">The integer value to store in the file.</param>
        public void Write(string section, string key, int value)
        {
            Write(section, key, value.ToString());
        }

        /// <summary>
        /// Store a string value in the given section and key.
        /// </summary>
        /// <param name="section">The section to store the value in.</param>
        /// <param name="key">The key the value will be stored as.</param>
        /// <param name="value">The string value to store in the file.</param>
        public void Write(string section, string key, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                RemoveValue(section, key);
            }
            // Creates the section and value elements if needed, so the first write of a key always
            // adds nodes.
            XmlElement val = GetValue(section, key, true);
            // The comparison is case-sensitive: writing the same text again changes nothing and
            // causes no save, while "Abc" over "abc" does rewrite.
            if (string.Compare(val.GetAttribute("value"), value, false) != 0)
            {
                val.SetAttribute("value", value);
                // Set only when a write really changes the stored text.
                _modified = true;
                if (_autoSave)
                {
                    Save();
                }
            }
        }

        //## PROPERTIES (3) 

        /// <summary>
        /// Determines if the file will be saved on disks after after each change. If this is false the Save method must be called to save the file.
        /// By default this is true.
        /// </summary>
        public bool AutoSave
        {
            get
            {
                return _autoSave;
            }
            set
            {
                _autoSave = value;
            }
        }

        /// <summary>
        /// Determines the filename of the xml ini file to use.
        /// </summary>
        public string FileName
        {
            get
            {
                return _filename;
            }
            set
            {
                // Only an existing file is accepted; the constructor that takes a name does not
                // check this.
                if (!File.Exists(value))
                {
                    throw new System.Exception(LanguageBundle.GetString("Error.FileDoesNotExist", value));
                }
                // Changing the name does not reload: a document already loaded stays in memory
                // until Refresh, and Save would write it to the new path.
                _filename = value;
            }
        }

        /// <summary>
        /// Determines if the ini file has been modified.
        /// </summary>
        public bool Modified
        {
            get
            {
                return _modified;
            }
            set
            {
                _modified = value;
            }
        }
    }
}
