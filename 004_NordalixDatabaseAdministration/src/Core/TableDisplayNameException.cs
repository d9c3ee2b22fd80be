/*
 * Exceptions for table display names, each putting the name into a fixed message. Every one of
 * them, the name conflict included, derives from TableDisplayNameException, so a single catch
 * covers them all.
 */
using System;

namespace Nordalix.Database.Administration.Core
{
    public class TableDisplayNameException : Exception
    {
        public TableDisplayNameException()
            : base("Table display name exception.")
        {
        }

        public TableDisplayNameException(string message)
            : base(message)
        {
        }
    }

    public class InvalidTableDisplayNameException : TableDisplayNameException
    {
        /// <summary>
        /// The second argument is appended after the message without any joining text, so it should
        /// be a complete sentence.
        /// </summary>
        public InvalidTableDisplayNameException(string name, string invalidChars)
            : base(string.Format("The display name '{0}' contains invalid characters. {1}", name, invalidChars))
        {
        }
    }

    public class TableDisplayNameAlreadyExistsException : TableDisplayNameException
    {
        public TableDisplayNameAlreadyExistsException(string name)
            : base(string.Format("A field with the display name '{0}' already exists.", name))
        {
        }

        /// <summary>
        /// Names the language code in which the duplicate was found. The one-argument form names
        /// only the display name.
        /// </summary>
        public TableDisplayNameAlreadyExistsException(string name, string language)
            : base(string.Format("The display name '{0}' in language code '{1}' is already used on another table.", name, language))
        {
        }
    }

    public class TableDisplayNameIsNullException : TableDisplayNameException
    {
        /// <summary>
        /// Refers to a null locale-string object, not to an empty name.
        /// </summary>
        public TableDisplayNameIsNullException()
            : base("The locale string object for the table display name is null.")
        {
        }
    }

    public class TableDisplayNameConflictsNameException : TableDisplayNameException
    {
        public TableDisplayNameConflictsNameException(string value)
            : base(string.Format("The table display name '{0}' is already used as name in another tables.", value))
        {
        }
    }
}
