/*
 * Represents a failed database login, with either a fixed message or one that names the username,
 * and can optionally wrap the exception that caused it.
 */
using System;

namespace Nordalix.Database.Administration.Core
{
    /// <summary>
    /// Thrown when login to a database fails.
    /// </summary>
    public class DatabaseLoginException : DatabaseException
    {
        public DatabaseLoginException() :
            base("Login failed.")
        {
        }

        /// <summary>
        /// The username is inserted into the message as given, so a null username produces empty
        /// quotes.
        /// </summary>
        public DatabaseLoginException(string username) :
            base(string.Format("Login with username '{0}' failed.", username))
        {
        }

        public DatabaseLoginException(Exception innerException) :
            base("Login failed.", innerException)
        {
        }

        public DatabaseLoginException(string username, Exception innerException) :
            base(string.Format("Login with username '{0}' failed.", username),
                 innerException)
        {
        }
    }
}
