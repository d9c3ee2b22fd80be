/*
 * Writes XML documents or text to files under a configurable folder. Both Dump overloads first
 * check IsEnabled, whose getter also creates the folder. They then resolve the target path through
 * GetFileInfo, which can choose a numbered free name. Every exception is caught and logged at
 * debug level, so a missing folder, a bad path or malformed XML means no file is written and
 * nothing reaches the caller.
 */
using log4net;
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;

namespace Nordalix.Satsuma.Utility
{
    public class FileDumper : IFileDumper
    {
        #region Private Fields
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private string _folder = string.Empty;

        /// <summary>
        /// Dumping also needs a non-empty folder, so an instance from the parameterless constructor
        /// stays inactive until Folder is set.
        /// </summary>
        private bool _isEnabled = true;
        #endregion 

        #region Public Constructors
        public FileDumper()
        {
        }

        public FileDumper(string folder)
        {
            _folder = folder;
            _isEnabled = true;
        }
        #endregion

        #region Public Properties
        public string Folder
        {
            get
            {
                return _folder;
            }
            set
            {
                _folder = value;
            }
        }

        public bool IsEnabled
        {
            get
            {
                // This getter has a side effect: it tries to create the folder. It returns true
                // only when enabled, the folder is non-empty and the folder exists afterwards. Any
                // exception from the file system yields false.
                if(_isEnabled && !string.IsNullOrEmpty(_folder)) 
                {
                    try
                    {
                        if(!Directory.Exists(_folder))
                            Directory.CreateDirectory(_folder);

                        return Directory.Exists(_folder);
                    }
                    catch {};
                }
                
                return false;
            }
            set
            {
                _isEnabled = value;
            }
        }
        #endregion

        #region Public Methods
        public void Dump(XmlDocument document, string filename, bool uniqueFilename)
        {
            try
            {
                if (IsEnabled && document != null)
                {
                    FileInfo file = GetFileInfo(Folder, filename, uniqueFilename);

                    if (file != null)
                    {
                        // filename may carry subfolders relative to Folder, so the file's own
                        // directory is created when it is missing.
                        if(!Directory.Exists(file.Directory.FullName))
                            Directory.CreateDirectory(file.Directory.FullName);

                        document.Save(file.FullName);
                    }
                }
            }
            catch(Exception ex)
            {
                _log.Debug("FileDumper.Dump", ex);
            }
        }

        public void Dump(string content, string filename, bool uniqueFilename)
        {
            try
            {
                if (IsEnabled && !string.IsNullOrEmpty(content))
                {
                    FileInfo file = GetFileInfo(Folder, filename, uniqueFilename);

                    if(file != null)
                    {
                        // Save XML files using XmlDocument.
                        if (string.Compare(file.Extension, ".xml", true) == 0)
                        {
                            XmlDocument doc = new XmlDocument();

                            // Reached only for an .xml extension, compared without regard to case.
                            // Content that is not well-formed XML throws here, is logged, and
                            // writes no file.
                            doc.LoadXml(content);
                            doc.Save(file.FullName);
                        }
                        else
                        {
                            // All other content will be encoded to western european.
                            StreamWriter writer = null;
                        
                            try
                            {
                                // append is false, so an existing file is overwritten. Characters
                                // outside ISO-8859-1 cannot be represented in this encoding.
                                writer = new StreamWriter(file.FullName, false, Encoding.GetEncoding("ISO-8859-1"));
                                writer.Write(content);
                            }
                            finally
                            {
                                if (writer != null)
                                    writer.Close();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Debug("FileDumper.Dump", ex);
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Returns Folder combined with filename or, with uniqueFilename, the first free numbered
        /// variant. For example, "reply.xml" with reply-0.xml and reply-1.xml present gives
        /// reply-2.xml. Only suffixes 0 to 499 are tried; if all exist, the plain path is returned
        /// and that file is overwritten.
        /// </summary>
        private FileInfo GetFileInfo(string folder, string filename, bool uniqueFilename)
        {
            FileInfo file = new FileInfo(Path.Combine(folder, filename));

            if (uniqueFilename)
            {
                string name = file.Name.Remove(file.Name.Length - file.Extension.Length);
                string extension = file.Extension;

                string result = string.Empty;
                for (int i = 0; i < 500 && string.IsNullOrEmpty(result); ++i)
                {
                    string filename2 = Path.Combine(folder, string.Format("{0}-{1}{2}", name, i.ToString(), extension));
                    if(!File.Exists(filename2))
                        result = filename2;
                }

                if (!string.IsNullOrEmpty(result))
                    file = new FileInfo(result);
            }

            return file;
        }
        #endregion
    }
}
