/*
 * Defines the exceptions raised while creating, opening, activating and configuring a database.
 * Most derive from DatabaseException. Its constructors either pass a message through, copy an
 * inner exception's message, or join a fixed message and the inner message with a newline.
 * NullStringException, its CollationIsNullException subclass and DatabaseAuthenticationException
 * derive directly from Exception, so a handler for DatabaseException does not catch them.
 */
using System;

namespace Nordalix.Database.Administration.Core
{
    /// <summary>
    /// Represents a database exception.
    /// </summary>
    public class DatabaseException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the DatabaseException class.
        /// </summary>
        public DatabaseException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the DatabaseException class.
        /// </summary>
        public DatabaseException(Exception innerException)
            : base(innerException.Message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the DatabaseException class.
        /// </summary>
        public DatabaseException(string message, Exception innerException)
            : base(string.Format("{0}\n{1}", message, innerException.Message), innerException)
        {
        }
    }

    /// <summary>
    /// The database could not be activated.
    /// </summary>
    public class ActivateServerException : DatabaseException
    {
        ///<summary>
        /// Initializes a new instance of the ActivateServerException class.
        ///</summary>
        public ActivateServerException(Exception innerException)
            : base("Failed to activate LIME Pro Server for the database.", innerException)
        {
        }
    }

    /// <summary>
    /// The add request was null.
    /// </summary>
    public class AddDatabaseRequestIsNullException : DatabaseException
    {
        ///<summary>
        /// Initializes a new instance of the AddDatabaseRequestIsNullException class.
        ///</summary>
        public AddDatabaseRequestIsNullException()
            : base("The AddDatabaseRequest object is null.")
        {
        }
    }

    /// <summary>
    /// The database could not be configured (level 2).
    /// </summary>
    public class AllowedLoginIsRequiredException : DatabaseException
    {
        ///<summary>
        /// Initializes a new instance of the AllowedLoginIsRequiredException class.
        ///</summary>
        public AllowedLoginIsRequiredException()
            : base("Either Lime Login or Windows Login must be allowed.")
        {
        }
    }

    /// <summary>
    /// A null value / empty string was passed for a LIME String reference.
    /// </summary>
    public class NullStringException : Exception
    {
        /// <summary>
        /// Builds the message from the given name; for example "collation value" gives "The
        /// collation value cannot be null or empty."
        /// </summary>
        public NullStringException(string name)
            : base(string.Format("The {0} cannot be null or empty.", name))
        {
        }
    }

    /// <summary>
    /// Raised for a missing collation. It is not a DatabaseException, so callers catch it as
    /// NullStringException or Exception.
    /// </summary>
    public class CollationIsNullException : NullStringException
    {
        ///<summary>
        /// Initializes a new instance of the CollationIsNullException class.
        ///</summary>
        public CollationIsNullException()
            : base("collation value")
        {
        }
    }

    /// <summary>
    /// Carries the rejected collation code in its message, while CollationIsNullException covers a
    /// missing one.
    /// </summary>
    public class CollationNotSupportedException : DatabaseException
    {
        ///<summary>
        /// Initializes a new instance of the CollationNotSupportedException class.
        ///</summary>
        public CollationNotSupportedException(string collation)
            : base(string.Format("The collation code '{0}' is not supported.", collation))
        {
        }
    }

    /// <summary>
    /// Wraps the failure from setting the language configuration. The base joins the fixed text and
    /// the inner message, so an inner "Timeout" gives "Failed to set database language
    /// configuration." then a newline and "Timeout". The inner exception must not be null, because
    /// its Message is read while the message is built.
    /// </summary>
    public class ConfigureDatabaseLanguagesException : DatabaseException
    {
        ///<summary>
        /// Initializes a new instance of the ConfigureDatabaseLanguagesException class.
        ///</summary>
        public ConfigureDatabaseLanguagesException(Exception innerException)
            : base("Failed to set database language configuration.", innerException)
        {
        }
    }

    /// <summary>
    /// The method argument names the login kind in the message. Passing "Windows" gives "Failed to
    /// set Windows Login configuration." followed by a newline and the inner message, which again
    /// must not be null.
    /// </summary>
    public class ConfigureDatabaseLoginException : DatabaseException
    {
        ///<summary>
        /// Initializes a new instance of the ConfigureDatabaseLoginException class.
        ///</summary>
        public ConfigureDatabaseLoginException(string method, Exception innerException)
            : base(string.Format("Failed to set {0} Login configuration.", method), innerException)
        {
        }
    }

    /// <summary>
    /// The requested database could not be created.
    /// </summary>
    public class CreateDatabaseException : DatabaseException
    {
        ///<summary>
        /// Initializes a new instance of the CreateDatabaseException class.
        ///</summary>
        public CreateDatabaseException(Exception innerException)
            : base("Failed to create a new database.", innerException)
        {
        }
    }

    /// <summary>
    /// The database server login can not be verified.
    /// </summary>
    public class DatabaseAuthenticationException : Exception
    {
        ///<summary>
        /// Initializes a new instance of the DatabaseAuthenticationException class.
        ///</summary>
        public DatabaseAuthenticationException()
            : base("Login authentication failed for currently logged in Windows user.")
        {
        }

        ///<summary>
        /// Initializes a new instance of the DatabaseAuthenticationException class.
        ///</summary>
        public DatabaseAuthenticationException(Exception innerException)
            : base("Login authentication failed for currently logged in Windows user.", innerException)
        {
        }
    }

    /// <summary>
    /// The database could not be found.
    /// </summary>
    public class DatabaseDoesNotExistException : DatabaseException
    {
        ///<summary>
        /// Initializes a new instance of the DatabaseDoesNotExistException class.
        ///</summary>
        public DatabaseDoesNotExistException(string databaseName, string serverName)
            : base(string.Format("There is no database with the name '{0}' on the server '{1}'.", databaseName, serverName))
        {
        }
    }

    /// <summary>
    /// The requested method is only allowed/supported for/on a master database.
    /// </summary>
    public class DatabaseIsNotMasterException : DatabaseException
    {
        ///<summary>
        /// Initializes a new instance of the DatabaseIsNotMasterException class.
        ///</summary>
        public DatabaseIsNotMasterException()
            : base("The requested operation is only supported on a master database.")
        {
        }
    }

    /// <summary>
    /// The requested method is only allowed/supported for/on a open database.
    /// </summary>
    public class DatabaseIsNotOpenException : DatabaseException
    {
        ///<summary>
        /// Initializes a new instance of the DatabaseIsNotOpenException class.
        ///</summary>
        public DatabaseIsNotOpenException()
            : base("The requested operation is only supported on an open database.")
        {
        }
    }

    /// <summary>
    /// A null database reference was passed.
    /// </summary>
    public class DatabaseIsNullException : DatabaseException
    {
        /// <summary>
        /// Initializes a new instance of the DatabaseIsNullException class.
        /// </summary>
        public DatabaseIsNullException()
            : base("The database object is null.")
        {
        }
    }
}
