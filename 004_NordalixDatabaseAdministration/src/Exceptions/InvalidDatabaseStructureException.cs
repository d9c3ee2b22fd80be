/*
 * Exception for a database structure found to be invalid, with the standard constructors: no
 * message, a message, a message with an inner exception, and deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace Nordalix.Database.Administration.Exceptions
{
    /// <summary>
    /// Thrown when a database structure is invalid, meaning there's no database catalog file (dbcf) and if the database
    /// is a Lime database it should at least contain the most basic tables that every Lime database must have.
    /// </summary>
    public class InvalidDatabaseStructureException : Exception, ISerializable
    {
        public InvalidDatabaseStructureException()
        {
        }

        public InvalidDatabaseStructureException(string message)
            : base(message)
        {
        }

        public InvalidDatabaseStructureException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Passes the serialized info to Exception so the exception survives serialization.
        /// </summary>
        protected InvalidDatabaseStructureException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
