using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Nordalix.Database.Ldc
{
    /// <summary>
    /// Represents a session for a Logic database.
    /// </summary>
    public class LdcSession : IDisposable
    {
        private static readonly string _version;
        private string _identifier;
        private bool _loggedInWithIdentifier;

        static LdcSession()
        {
            _version = string.Format("{0} {1}",
                Assembly.GetExecutingAssembly().GetName().Name,
                Assembly.GetExecutingAssembly().GetName().Version);
            _version = _version.Substring(0, Math.Min(_version.Length, 64));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LdcSession"/> class.
        /// </summary>
        /// <param name="database">The name of the database to login to.</param>
        public LdcSession(string database)
            : this(Environment.MachineName, database)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LdcSession"/> class.
        /// </summary>
        /// <param name="server">The name of the server where the database resides.</param>
        /// <param name="database">The name of the database to login to.</param>
        public LdcSession(string server, string database)
        {
            if (string.IsNullOrEmpty(server) && string.IsNullOrEmpty(database))
            {
                throw new ArgumentException("Server and database must be specified.");
            }

            if (string.IsNullOrEmpty(server))
            {
                throw new ArgumentException("Server must be specified.");
            }

            if (string.IsNullOrEmpty(database))
            {
                throw new ArgumentException("Database must be specified.");
            }

            this.Server = server;
            this.Database = database;

            _identifier = string.Empty;
            _loggedInWithIdentifier = false;
        }

        /// <summary>
        /// Gets the name of the server where the database resides.
        /// </summary>
        /// <value>The name of the server where the database resides.</value>
        public string Server { get; private set; }

        /// <summary>
        /// Gets the name of the database.
        /// </summary>
        /// <value>The name of the database.</value>
        public string Database { get; private set; }

        /// <summary>
        /// Gets the name of the user that has logged in.
        /// </summary>
        /// <value>The name of the user that has logged in.</value>
        public string UserName { get; private set; }

        /// <summary>
        /// Gets a string that identifies the session.
        /// </summary>
        /// <value>A string that identifies the session.</value>
        public string Identifier
        {
            get { return _identifier; }
        }

        /// <summary>
        /// Login to a session using a session identifier previously retrieved from
        /// another session.
        /// </summary>
        /// <param name="identifier">The identifier of the session to use.</param>
        /// <remarks>The specified session identifier should be retrieved from another
        /// session using the <see cref="Identifier"/> property.</remarks>
        /// <exception cref="ArgumentException"><paramref name="identifier"/> is <see langword="null"/>
        /// or empty.</exception>
        /// <exception cref="InvalidSessionException"><paramref name="identifier"/>
        /// is not a valid session identifier.</exception>
        public void Login(string identifier)
        {
            if (string.IsNullOrEmpty(identifier))
            {
                throw new ArgumentException("Identifier must be specifed.");
            }

            _identifier = identifier;

            if (this.IsValid())
            {
                _loggedInWithIdentifier = true;
            }
            else
            {
                _identifier = string.Empty;
                _loggedInWithIdentifier = false;
                throw new InvalidSessionException(string.Format("The specified sessionidentifier '{0}' is invalid.", identifier));
            }
        }

        /// <summary>
        /// Login to a session with the specified user credentials.
        /// </summary>
        /// <param name="userName">The name of the user that should log in to the database.</param>
        /// <param name="password">The password.</param>
        public void Login(string userName, string password)
        {
            dynamic Session = null;
            this.UserName = userName;

            try
            {
                Session = LdcInterop.CreateObject("LDC.Session", this.Server);

                try
                {
                    if (string.IsNullOrEmpty(userName))
                    {
                        _identifier = Session.Authenticate(
                            this.Database,    // Database
                            Environment.MachineName,
                            true,
                            _version,
                            string.Empty,
                            true
                        );
                    }
                    else
                    {
                        _identifier = Session.Login(
                            userName,  // UserName
                            password,  // Password
                            this.Database,    // Database
                            Environment.MachineName,
                            true,
                            _version);
                    }
                }
                catch (TargetInvocationException)
                {
                    throw;
                }

                try
                {
                    int userId = Session.UserID;
                    if (userId != 1)
                    {
                        Session.ActiveGroups = Session.AllGroups;
                    }
                }
                catch (TargetInvocationException)
                {
                    throw;
                }
            }
            finally
            {
                if (Session != null && Marshal.IsComObject(Session))
                {
                    Marshal.FinalReleaseComObject(Session);
                }
            }
        }

        /// <summary>
        /// Logout from the database.
        /// </summary>
        public void Logout()
        {
            dynamic Session = null;
            if (string.IsNullOrEmpty(_identifier))
            {
                return;
            }

            if(this._loggedInWithIdentifier)
            {
                // This must not be a real session. No need to logout.
                this._identifier = string.Empty;
                _loggedInWithIdentifier = false;
                return;
            }

            try
            {
                Session = LdcInterop.CreateObject("LDC.Session", this.Server);
                if (Session != null)
                {
                    Session.Logout(this._identifier);
                    this._identifier = string.Empty;
                    UserName = null;

                }
            }
            finally
            {
                if (Session != null && Marshal.IsComObject(Session))
                {
                    Marshal.FinalReleaseComObject(Session);
                }
            }
        }

        /// <summary>
        /// Determines whether the current user is granted administrator permissions.
        /// </summary>
        /// <returns>
        /// 	<see langword="true"/> if the current user is granted administrator permissions.;
        /// otherwise <see langword="false"/>.
        /// </returns>
        public bool IsAdministrator()
        {
            dynamic session = null;
            bool isAdministrator = false;
            try
            {
                session = LdcInterop.CreateObject("LDC.Session", this.Server, _identifier);
                object[] groups = session.ActiveGroups as object[];
                isAdministrator = groups.Contains((Int32)1);
            }
            finally
            {
                if (session != null && Marshal.IsComObject(session))
                {
                    Marshal.FinalReleaseComObject(session);
                }
            }

            return isAdministrator;
        }

        /// <summary>
        /// Checks the current session using the session identifier.
        /// </summary>
        /// <returns><see langword="true" /> if the current session is valid;
        /// else <see langword="false"></see>.</returns>
        public bool IsValid()
        {
            bool valid = false;
            if (!string.IsNullOrEmpty(_identifier))
            {
                object ds = null;
                try
                {
                    ds = LdcInterop.CreateObject("LDC.DataStructure", this.Server, _identifier);

                    valid = true;
                }
                catch
                {
                    _identifier = string.Empty;
                }
                finally
                {
                    if (null != ds && Marshal.IsComObject(ds))
                    {
                        Marshal.FinalReleaseComObject(ds);
                    }
                }
            }

            return valid;
        }

        public void Dispose()
        {
            try
            {
                this.Logout();
            }
            catch
            {
            }
        }
    }
}
