/*
 * Exceptions for invalid relations. The message-and-inner form joins the two messages with a
 * newline, and AddRelationException uses that form with fixed text.
 */
using System;

namespace Nordalix.Database.Administration.Core
{
    public class RelationException : Exception
    {
        public RelationException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// The inner exception must not be null, because its Message is read here.
        /// </summary>
        public RelationException(Exception innerException)
            : base(innerException.Message, innerException)
        {
        }

        /// <summary>
        /// For example, ("X", inner with message "Y") gives "X\nY".
        /// </summary>
        public RelationException(string message, Exception innerException)
            : base(string.Format("{0}\n{1}", message, innerException.Message), innerException)
        {
        }
    }

    public class AddRelationException : RelationException
    {
        public AddRelationException(Exception innerException)
            : base("Add relation failed.", innerException)
        {
        }
    }
}
