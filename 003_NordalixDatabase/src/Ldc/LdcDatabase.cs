using System;
using System.Runtime.InteropServices;

namespace Nordalix.Database.Ldc
{
    /// <summary>
    /// LdcDatabase
    /// </summary>
    public class LdcDatabase : IDisposable
    {
        private dynamic _database;
        private bool _disposed = false;

        /// <summary>
        /// Specifies if the database should update in batch or in real-time.
        /// </summary>
        /// <value><see cref="UpdateMode" /></value>
        public UpdateMode UpdateMode
        {
            get
            {
                return (UpdateMode)Database.UpdateMode;
            }
            set
            {
                Database.UpdateMode = (int)value;
            }
        }

        private dynamic Database
        {
            get
            {
                if (_database == null)
                {
                    _database = LdcInterop.CreateObject("LDC.Database", Server, SessionIdentifier);
                }

                return _database;
            }
        }

        /// <summary>
        /// Current session identifier.
        /// </summary>
        public string SessionIdentifier { get; private set; }

        /// <summary>
        /// Current database server.
        /// </summary>
        public string Server { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="LdcDatabase" /> class by using the
        /// specified session identifier.
        /// </summary>
        /// <param name="sessionIdentifier">A session identifier.</param>
        /// <exception cref="System.ArgumentException">
        /// The parameter <paramref name="sessionIdentifier" /> cannot be null,
        /// empty or consist of only whitespace characters.
        /// </exception>
        public LdcDatabase(string sessionIdentifier)
        {
            if (string.IsNullOrWhiteSpace(sessionIdentifier))
            {
                throw new ArgumentException("sessionIdentifier must be specified.");
            }

            SessionIdentifier = sessionIdentifier;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LdcDatabase" /> class by using the
        /// specified session identifier and server.
        /// </summary>
        /// <param name="sessionIdentifier">A session identifier.</param>
        /// <param name="server">A database server.</param>
        /// <exception cref="System.ArgumentException">
        /// The parameter <paramref name="sessionIdentifier" /> cannot be null,
        /// empty or consist of only whitespace characters.
        /// </exception>
        public LdcDatabase(string sessionIdentifier, string server)
            : this(sessionIdentifier)
        {
            Server = server;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LdcDatabase" /> class by using the
        /// specified session.
        /// </summary>
        /// <param name="session">A <see cref="LdcSession" /> instance.</param>
        /// <exception cref="System.ArgumentException">
        /// <para>The parameter <paramref name="session" /> cannot be null or invalid.</para></exception>
        public LdcDatabase(LdcSession session)
        {
            if (session == null)
            {
                throw new ArgumentException("session must be specified.");
            }

            if (!session.IsValid())
            {
                throw new ArgumentException("The specified session is invalid.");
            }

            SessionIdentifier = session.Identifier;
            Server = session.Server;
        }

        /// <summary>
        /// Adds data to the database.
        /// <para>The database must be updated afterwards.</para>
        /// </summary>
        /// <param name="data">XML data.</param>
        public void AddDatabase(string data)
        {
            if (!string.IsNullOrWhiteSpace(data))
            {
                Database.AddDatabase(data);
            }
        }

        /// <summary>
        /// Adds data to the database and returns the data.
        /// <para>The database must be updated afterwards.</para>
        /// </summary>
        /// <param name="data">XML data.</param>
        /// <returns>The updated data.</returns>
        public string AddDatabase2(string data)
        {
            var result = string.Empty;

            if (!string.IsNullOrWhiteSpace(data))
            {
                result = Database.AddDatabase2(data);
            }

            return result;
        }

        /// <summary>
        /// Adds data to the database and returns the data.
        /// <para>This method updates the database on the server.</para>
        /// </summary>
        /// <param name="data">XML data.</param>
        /// <returns>The updated data.</returns>
        public string AddString(string data)
        {
            var result = string.Empty;

            if (!string.IsNullOrWhiteSpace(data))
            {
                result = Database.AddString(data);
            }

            return result;
        }

        /// <summary>
        /// Reads a <see href="http://msdn.microsoft.com/en-us/library/ba3t34ps(v=vs.100).aspx">
        /// BLOB</see> file from the database.
        /// </summary>
        /// <param name="idfile">ID of the file containing the BLOB.</param>
        /// <returns>A byte array containing BLOB data.</returns>
        public byte[] GetFile(int idfile)
        {
            byte[] result = null;

            if (idfile > 0)
            {
                result = (byte[])Database.GetFile(idfile);
            }

            return result;
        }

        /// <summary>
        /// Removes data from the database.
        /// <para>The database must be updated afterwards.</para>
        /// </summary>
        /// <param name="data">XML data.</param>
        public void RemoveDatabase(string data)
        {
            if (!string.IsNullOrWhiteSpace(data))
            {
                Database.RemoveDatabase(data);
            }
        }

        /// <summary>
        /// Removes member from the database.
        /// <para>The database must be updated afterwards.</para>
        /// </summary>
        /// <param name="data">XML data.</param>
        public void RemoveMember(string data)
        {
            if (!string.IsNullOrWhiteSpace(data))
            {
                Database.RemoveMember(data);
            }
        }

        /// <summary>
        /// Commits any changes that have been done in the database.
        /// <para>This method must be called in order to save changes.</para>
        /// <para>
        /// UpdateBatch2 commits the changes but does not return the XML contained
        /// within the session.
        /// </para>
        /// </summary>
        public string UpdateBatch2()
        {
            var result = string.Empty;

            if (_database != null)
            {
                result = _database.UpdateBatch2();
            }

            return result;
        }

        /// <summary>
        /// Updates data in the database.
        /// <para>The database must be updated afterwards.</para>
        /// </summary>
        /// <param name="data">XML data.</param>
        public void UpdateDatabase(string data)
        {
            if (!string.IsNullOrWhiteSpace(data))
            {
                Database.UpdateDatabase(data);
            }
        }

        /// <summary>
        /// Updates file data within the database.
        /// </summary>
        /// <param name="xml">Xml representing the file.</param>
        public void UpdateFile(string xml)
        {
            if (!string.IsNullOrEmpty(xml))
            {
                object unused = null;
                object result = null;

                Database.UpdateFile(xml, unused, ref result);
            }
        }

        /// <summary>
        /// Updates file data within the database.
        /// </summary>
        /// <param name="xml">Xml representing the file.</param>
        /// <param name="attribute">Optional file attribute.</param>
        /// <param name="value">Can either retrieve or set the attribute, <paramref name="attribute" />.</param>
        public void UpdateFile(string xml, string attribute, ref object value)
        {
            if (!string.IsNullOrEmpty(xml))
            {
                Database.UpdateFile(xml, attribute, ref value);
            }
        }

        /// <summary>
        /// Disposes <see cref="LdcDatabase" />.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // http://msdn.microsoft.com/en-us/library/b1yfkh5e(v=vs.100).aspx
            if (!_disposed)
            {
                if (disposing)
                {
                    if (_database != null && Marshal.IsComObject(_database))
                    {
                        Marshal.ReleaseComObject(_database);
                        _database = null;
                    }
                }

                _disposed = true;
            }
        }
    }
}
