/*
 * Defines the exceptions raised for field problems: invalid, duplicate or conflicting names and
 * display names, option key and option string clashes, bad field types, failed additions and
 * missing fields. Every subclass formats its arguments into a fixed English sentence and passes
 * the result to a base constructor, so callers supply only the values. FieldNameException and
 * FieldDisplayNameException are intermediate groups, so one catch clause can handle a whole
 * family. The wrapping constructors of FieldException put the inner exception's text into Message,
 * so a caller that shows only Message still sees the underlying cause.
 */
namespace Nordalix.Database.Administration.Core
{
    using System;

    /// <summary>
    /// Root of the field exception hierarchy; its three constructors decide how an inner
    /// exception's text appears in Message.
    /// </summary>
    public class FieldException : Exception
    {
        public FieldException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Message is taken from innerException.Message, so a null innerException throws
        /// NullReferenceException inside the constructor instead of building this exception.
        /// </summary>
        public FieldException(Exception innerException)
            : base(innerException.Message, innerException)
        {
        }

        /// <summary>
        /// Joins both texts with a newline: "Add field 'Name' failed." plus an inner message
        /// "Timeout" gives "Add field 'Name' failed.\nTimeout". A null innerException throws
        /// NullReferenceException here as well.
        /// </summary>
        public FieldException(string message, Exception innerException) 
            : base(string.Format("{0}\n{1}", message, innerException.Message), innerException)
        {
        }
    }

    /// <summary>
    /// Groups every name validation failure below it; the parameterless form carries only a generic
    /// sentence.
    /// </summary>
    public class FieldNameException : FieldException
    {
        public FieldNameException()
            : base("Field name exception.")
        {
        }

        public FieldNameException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// validChars is inserted exactly as given, so the caller decides how the list of allowed
    /// characters is worded.
    /// </summary>
    public class InvalidFieldNameFirstCharException : FieldNameException
    {
        public InvalidFieldNameFirstCharException(string value, string validChars)
            : base(string.Format("The field name '{0}' begins with an invalid character. Valid characters are: {1}", value, validChars))
        {
        }
    }

    /// <summary>
    /// Same template pattern as the first-character case, but the message reports invalid
    /// characters anywhere in the name.
    /// </summary>
    public class InvalidFieldNameException : FieldNameException
    {
        public InvalidFieldNameException(string value, string validChars)
            : base(string.Format("The field name '{0}' contains invalid characters. Valid characters are: {1}", value, validChars))
        {
        }
    }

    public class FieldNameAlreadyExistsException : FieldNameException
    {
        public FieldNameAlreadyExistsException(string value)
            : base(string.Format("A field named '{0}' already exists.", value))
        {
        }
    }

    /// <summary>
    /// Takes no arguments, so the message cannot name the field it refers to.
    /// </summary>
    public class FieldNameIsNullException : FieldNameException
    {
        public FieldNameIsNullException()
            : base("The field name cannot be empty.")
        {   
        }
    }

    /// <summary>
    /// The two-argument form adds the language in which the clashing display name is used.
    /// </summary>
    public class FieldNameConflictsDisplayNameException : FieldNameException
    {
        public FieldNameConflictsDisplayNameException(string name)
            : base(string.Format("The field name '{0}' is used as display name by another field.", name))
        {
        }

        public FieldNameConflictsDisplayNameException(string name, string language)
            : base(string.Format("The field name '{0}' is used as display name in '{1}' by another field.", name, language))
        {
        }
    }

    /// <summary>
    /// Groups the display name failures, just as FieldNameException groups the name failures.
    /// </summary>
    public class FieldDisplayNameException : FieldException
    {
        public FieldDisplayNameException()
            : base("Field display name exception.")
        {
        }

        public FieldDisplayNameException(string message)
            : base(message)
        {
        }
    }

    public class InvalidFieldDisplayNameException : FieldDisplayNameException
    {
        /// <summary>
        /// invalidChars is appended after the first sentence without a label, so it should read as
        /// a sentence of its own.
        /// </summary>
        public InvalidFieldDisplayNameException(string name, string invalidChars)
            : base(string.Format("The field display name '{0}' contains invalid characters. {1}", name, invalidChars))
        {
        }
    }

    public class FieldDisplayNameAlreadyExistsException : FieldDisplayNameException
    {
        public FieldDisplayNameAlreadyExistsException(string name)
            : base(string.Format("A field with the display name '{0}' already exists.", name))
        {
        }

        /// <summary>
        /// With a language, the message reports that the display name in that language is used as a
        /// name by another field, not that it duplicates another display name.
        /// </summary>
        public FieldDisplayNameAlreadyExistsException(string name, string language)
            : base(string.Format("The display name '{0}' in language '{1}' is used as name by another field.", name, language))
        {
        }
    }

    public class FieldDisplayNameIsNullException : FieldDisplayNameException
    {
        /// <summary>
        /// The message refers to the locale string object holding the display name, not to the
        /// display name text.
        /// </summary>
        public FieldDisplayNameIsNullException()
            : base("The locale string object for the field display name is null.")
        {
        }
    }

    public class FieldDisplayNameConflictsNameException : FieldDisplayNameException
    {
        public FieldDisplayNameConflictsNameException(string value)
            : base(string.Format("The table contains a field using '{0}' as name.", value))
        {
        }
    }

    public class SeparatorDisplayNameAlreadyExistsException : FieldDisplayNameException
    {
        public SeparatorDisplayNameAlreadyExistsException(string name, string language)
            : base(string.Format("The table already contains a separator with the display name '{0}' in language '{1}'.", name, language))
        {
        }
    }

    public class AddFieldException : FieldException
    {
        public AddFieldException()
            : base("Add field failed.")
        {
        }

        /// <summary>
        /// Passes straight to FieldException(Exception), so Message is exactly the inner
        /// exception's message, with no "Add field" prefix.
        /// </summary>
        public AddFieldException(Exception innerException)
            : base(innerException)
        {
        }

        /// <summary>
        /// Produces a two-line message, for example "Add field 'Price' failed." followed by the
        /// inner exception's text on the next line.
        /// </summary>
        public AddFieldException(string name, Exception innerException)
            : base(string.Format("Add field '{0}' failed.", name), innerException)
        {
        }
    }

    public class AddRelationFieldOnFieldsException : FieldException
    {
        public AddRelationFieldOnFieldsException()
            : base("Relation fields must be added through adding a relation.")
        {
        }
    }

    /// <summary>
    /// One message covers both a null collection and an empty one, so the two cases cannot be told
    /// apart from the text.
    /// </summary>
    public class FieldCollectionIsNullException : FieldException
    {
        public FieldCollectionIsNullException()
            : base("The field collection is null or empty.")
        {
        }
    }

    public class FieldDoesNotExistException : FieldException
    {
        public FieldDoesNotExistException()
            : base("The specified field does not exist")
        {
        }

        public FieldDoesNotExistException(string name)
            : base(string.Format("The field '{0}' does not exist", name))
        {
        }
    }

    public class FieldIsNullException : FieldException
    {
        public FieldIsNullException()
            : base("The field object is null.")
        {
        }
    }

    public class FieldOptionKeyAlreadyExistsException : FieldException
    {
        public FieldOptionKeyAlreadyExistsException(string key)
            : base(string.Format("The option key '{0}' is already used by another option for the same field.", key))
        {
        }
    }

    /// <summary>
    /// The one-argument message is the same text as FieldOptionKeyAlreadyExistsException, so
    /// handlers must tell the two apart by type, not by Message.
    /// </summary>
    public class FieldOptionKeyConflictsWithOptionStringException : FieldException
    {
        public FieldOptionKeyConflictsWithOptionStringException(string key)
            : base(string.Format("The option key '{0}' is already used by another option for the same field.", key))
        {
        }

        public FieldOptionKeyConflictsWithOptionStringException(string key, string language)
            : base(string.Format("The option key '{0}' is already used by another option in language '{1}' for the same field.", key, language))
        {
        }
    }

    public class FieldOptionStringAlreadyExistsException : FieldException
    {
        public FieldOptionStringAlreadyExistsException(string optionString)
            : base(string.Format("The option '{0}' is already used by another option for the same field.", optionString))
        {
        }

        public FieldOptionStringAlreadyExistsException(string optionString, string language)
            : base(string.Format("The option '{0}' in language '{1}' is already used by another option for the same field.", optionString, language))
        {
        }
    }

    /// <summary>
    /// Mirrors the key conflict above from the option string side, with an optional language.
    /// </summary>
    public class FieldOptionStringConflictsWithOptionKeyStringException : FieldException
    {
        public FieldOptionStringConflictsWithOptionKeyStringException(string optionString)
            : base(string.Format("The option '{0}' is already used as key by another option for the same field.", optionString))
        {
        }

        public FieldOptionStringConflictsWithOptionKeyStringException(string optionString, string language)
            : base(string.Format("The option '{0}' in language '{1}' is already used as key by another option for the same field.", optionString, language))
        {
        }
    }

    public class InvalidFieldTypeException : FieldException
    {
        public InvalidFieldTypeException()
            : base("The specified field type is invalid.")
        {
        }

        /// <summary>
        /// Reads fieldType.Name, so passing null throws NullReferenceException while the exception
        /// is being constructed.
        /// </summary>
        public InvalidFieldTypeException(Meta.FieldType fieldType)
            : base(string.Format("The specified field type '{0}' is invalid.", fieldType.Name))
        {
        }

        public InvalidFieldTypeException(string value)
            : base(string.Format("The specified field type '{0}' is invalid.", value))
        {
        }
    }

    public class SystemFieldNameConflictException : FieldException
    {
        public SystemFieldNameConflictException(string value)
            : base(string.Format("The value '{0}' conflicts with a system field name.", value))
        {
        }
    }

    /// <summary>
    /// The parameterless and table-name forms carry the same rule: a table allows only one user
    /// field.
    /// </summary>
    public class TableAlreadyHasUserFieldException : FieldException
    {
        public TableAlreadyHasUserFieldException()
            : base("The table already has a user field and only one user field i permitted on a table.")
        {   
        }

        public TableAlreadyHasUserFieldException(string tableName)
            : base(string.Format("The table '{0}' already has a user field and only one user field is permitted on a table.", tableName))
        {
        }
    }

    /// <summary>
    /// fieldName names the relation field that lacks a SQL expression; the message states that both
    /// sides of a virtual relation need one.
    /// </summary>
    public class VirtualRelationSqlIsNullException : FieldException
    {
        public VirtualRelationSqlIsNullException(string fieldName)
            : base(string.Format("Virtual relations requires sql expressions on both relation fields. The relation field '{0}' does not have a sql expression.", fieldName))
        {
        }
    }
}
