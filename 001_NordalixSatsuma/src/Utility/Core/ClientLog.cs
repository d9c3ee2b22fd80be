/*
 * Static entry point for client logging and data dumps that forwards to the Client.ILog set
 * through Log. Setting Log also records that log's log4net configuration element and marks it as
 * not yet applied; GetLog applies it once on its next call and then hands out log4net loggers.
 * DataDump writes through the data dumper and falls back to the debug dumper, while DebugDump and
 * DebugData use only the debug dumper. Every member swallows its own exceptions and does nothing
 * while no log is set.
 */
namespace Nordalix.Satsuma.Utility.Core
{
    using System;
    using System.IO;
    using System.Xml;
    using Nordalix.Satsuma.Data;

    public static class ClientLog
    {
        #region Static Fields (3) 
        /// <summary>
        /// Null until Log is set; every dump and clear call checks it first.
        /// </summary>
        private static Client.ILog _log;
        private static XmlElement _log4netConfiguration;
        /// <summary>
        /// False whenever a new configuration element has arrived and has not yet been passed to
        /// log4net.
        /// </summary>
        private static bool _log4netIsConfigured;
        #endregion Static Fields 

        #region Static Properties (2) 
        public static string DataDumpFolder
        {
            set
            {
                try
                {
                    if (_log != null && _log.DataDumper != null)
                    {
                        // Only changes a dumper that already exists; with no log or no data dumper
                        // the value is dropped, not kept for later.
                        _log.DataDumper.Folder = value;
                    }
                }
                catch
                {
                    // Logs cannot produce exceptions in a release application.
                }
            }
        }
        public static Client.ILog Log
        {
            set
            {
                try
                {
                    _log = value;
                    // Compares the configuration elements by reference, so handing over a log with
                    // the same element does not reconfigure log4net; setting null keeps the old
                    // element and its configured flag.
                    if (_log != null && _log4netConfiguration != _log.Log4NetConfiguration)
                    {
                        _log4netConfiguration = _log.Log4NetConfiguration;
                        _log4netIsConfigured = false;
                    }
                }
                catch
                {
                    // Logs cannot produce exceptions in a release application.
                }
            }
        }
        #endregion Static Properties 

        #region Static Methods (7) 
        public static void ClearDataDump()
        {
            try
            {
                if (_log != null && _log.DataDumper != null)
                {
                    if (Directory.Exists(_log.DataDumper.Folder))
                    {
                        // Guarded by the existence check, so a missing folder is not an error
                        // here.
                        InputOutput.DeleteDirectory(_log.DataDumper.Folder);
                    }
                }
            }
            catch
            {
                // Logs cannot produce exceptions in a release application.
            }
        }

        public static void ClearDebugDump()
        {
            try
            {
                if (_log != null && _log.DebugDumper != null)
                {
                    if (Directory.Exists(_log.DebugDumper.Folder))
                    {
                        InputOutput.DeleteDirectory(_log.DebugDumper.Folder);
                    }
                }
            }
            catch
            {
                // Logs cannot produce exceptions in a release application.
            }
        }

        public static void DataDump(XmlDocument document, string filename, bool uniqueFilename = false)
        {
            try
            {
                if (_log != null && _log.DataDumper != null)
                {
                    // The data dumper wins when both exist; the debug dumper is used only when no
                    // data dumper is set.
                    _log.DataDumper.Dump(document, filename, uniqueFilename);
                }
                else if (_log != null && _log.DebugDumper != null)
                {
                    _log.DebugDumper.Dump(document, filename, uniqueFilename);
                }
            }
            catch
            {
                // Logs cannot produce exceptions in a release application.
            }
        }

        public static void DataDump(string content, string filename, bool uniqueFilename)
        {
            try
            {
                if (_log != null && _log.DataDumper != null)
                {
                    _log.DataDumper.Dump(content, filename, uniqueFilename);
                }
                else if (_log != null && _log.DebugDumper != null)
                {
                    _log.DebugDumper.Dump(content, filename, uniqueFilename);
                }
            }
            catch
            {
                // Logs cannot produce exceptions in a release application.
            }
        }

        public static void DebugDump(XmlDocument document, string filename, bool uniqueFilename = false)
        {
            try
            {
                if (_log != null && _log.DebugDumper != null)
                {
                    _log.DebugDumper.Dump(document, filename, uniqueFilename);
                }
            }
            catch
            {
                // Logs cannot produce exceptions in a release application.
            }
        }

        public static void DebugData(string content, string filename, bool uniqueFilename)
        {
            try
            {
                if (_log != null && _log.DebugDumper != null)
                {
                    // Works like DebugDump but for string content, with no fallback to the data
                    // dumper.
                    _log.DebugDumper.Dump(content, filename, uniqueFilename);
                }
            }
            catch
            {
                // Logs cannot produce exceptions in a release application.
            }
        }

        public static log4net.ILog GetLog(Type type)
        {
            try
            {
                // Configures only once per configuration element; with no element set, log4net is
                // left as it is.
                if (!_log4netIsConfigured && _log4netConfiguration != null)
                {
                    log4net.Config.XmlConfigurator.Configure(_log4netConfiguration);
                    // Set only after Configure returns, so a failed configuration is tried again
                    // on the next GetLog.
                    _log4netIsConfigured = true;
                }
            }
            catch
            {
                // Logs cannot produce exceptions in a release application.
            }

            // Runs outside the try, so a logger is returned even when configuration failed or none
            // was set.
            return log4net.LogManager.GetLogger(type);
        }
        #endregion Static Methods 

    }
}
