/*
 * Exceptions raised when adding or finding tables. AddTableException builds its message from a
 * table name, an inner exception's message, or both. Neither overload that takes an inner
 * exception passes it on as InnerException, so only its text survives. The name-and-inner form
 * puts a blank line between the two messages, for example "Add table 'T' failed.\n\nreason".
 * RelatedTableDoesNotExistException, TableCollectionIsNullException and TableIsNullException carry
 * fixed or name-filled messages. TableDoesNotExistException hands the item kind "table" to
 * ItemDoesNotExistException, which builds the text.
 */
using System;

namespace Nordalix.Database.Administration.Core
{
    /// <summary>
    /// The exception that is thrown when a table cannot
    /// be added to the database.
    /// </summary>
    public class AddTableException : Exception
    {
        #region Constructors

        /// <summary>
        /// Creates a new instance of AddTableException.
        /// </summary>
        public AddTableException()
            : base("Add table failed.")
        {
        }

        /// <summary>
        /// Creates a new instance of AddTableException.
        /// </summary>
        /// <param name="innerException"></param>
        public AddTableException(Exception innerException)
            : base(innerException.Message)
        {
        }

        /// <summary>
        /// Creates a new instance of AddTableException.
        /// </summary>
        /// <param name="name">The name of the table.</param>
        public AddTableException(string name)
            : base(string.Format("Add table '{0}' failed.", name))
        {
        }

        /// <summary>
        /// Creates a new instance of AddTableException.
        /// </summary>
        /// <param name="innerException"></param>
        /// <param name="name">The name of the table.</param>
        public AddTableException(string name, Exception innerException)
            : base(string.Format("Add table '{0}' failed.\n\n{1}", name, innerException.Message))
        {
        }

        #endregion
    }

    /// <summary>
    /// The exception that is thrown when a related to a field/attribute does not exist.
    /// </summary>
    public class RelatedTableDoesNotExistException : Exception
    {
        #region Constructors

        /// <summary>
        /// Creates a new instance of RelatedTableDoesNotExistException.
        /// </summary>
        public RelatedTableDoesNotExistException()
            : base("The related table does not exist.")
        {
        }

        /// <summary>
        /// Creates a new instance of RelatedTableDoesNotExistException.
        /// </summary>
        /// <param name="value">The name of the related table.</param>
        public RelatedTableDoesNotExistException(string value)
            : base(string.Format("The related table '{0}' does not exist.", value))
        {
        }

        #endregion
    }

    /// <summary>
    /// The exception that is thrown when an the collection object
    /// used for adding tables is null or empty.
    /// </summary>
    public class TableCollectionIsNullException : Exception
    {
        /// <summary>
        /// Creates a new instance of TableCollectionIsNullException.
        /// </summary>
        public TableCollectionIsNullException()
            : base("The table collection is null or empty.")
        {
        }
    }

    /// <summary>
    /// The exception that is thrown when a table does not exist.
    /// </summary>
    public class TableDoesNotExistException : ItemDoesNotExistException
    {
        /// <summary>
        /// Passes only the item kind, so the message cannot name the missing table.
        /// </summary>
        public TableDoesNotExistException()
            : base ("table")
        {
        }

        /// <summary>
        /// Passes the item kind together with the name of the table that was not found.
        /// </summary>
        public TableDoesNotExistException(string value)
            : base ("table", value)
        {
        }
    }

    /// <summary>
    /// The exception that is thrown when a table object is null.
    /// </summary>
    public class TableIsNullException : Exception
    {
        #region Constructors

        /// <summary>
        /// Creates a new instance of TableIsNullException.
        /// </summary>
        public TableIsNullException()
            : base("The table object is null.")
        {
        }

        #endregion
    }
}
