/*
 * Exceptions for table names. The subclasses put the offending name into fixed message text, so
 * catching TableNameException covers invalid characters, duplicates and empty names.
 * TableNameConflictsDisplayNameException derives from Exception directly, so a catch of
 * TableNameException does not catch it.
 */
using System;

namespace Nordalix.Database.Administration.Core
{
    public class TableNameException : Exception
    {
        public TableNameException()
            : base("Table name exception.")
        {
        }

        public TableNameException(string message)
            : base(message)
        {
        }
    }

    public class InvalidTableNameException : TableNameException
    {
        /// <summary>
        /// For example, ("a b", "A-Z") gives "The table name 'a b' contains invalid characters.
        /// Valid characters are: A-Z".
        /// </summary>
        public InvalidTableNameException(string value, string validChars)
            : base(string.Format("The table name '{0}' contains invalid characters. Valid characters are: {1}", value, validChars))
        {
        }
    }

    public class TableNameAlreadyExistsException : TableNameException
    {
        public TableNameAlreadyExistsException(string value)
            : base(string.Format("A table named '{0}' already exists.", value))
        {
        }
    }

    public class TableNameIsNullException : TableNameException
    {
        public TableNameIsNullException()
            : base("The table name cannot be empty.")
        {
        }
    }

    public class TableNameConflictsDisplayNameException : Exception
    {
        public TableNameConflictsDisplayNameException(string value)
            : base(string.Format("The table name '{0}' is used as display name by another table.", value))
        {
        }
    }
}
