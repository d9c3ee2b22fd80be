/*
 * Exception for an unsupported language, with the usual message and inner-exception constructors
 * and a serialization constructor.
 */
using System;
using System.Runtime.Serialization;

namespace Nordalix.Database.Administration.Exceptions
{
    public class LanguageNotSupportedException : Exception, ISerializable
    {
        public LanguageNotSupportedException()
            : base()
        {
        }

        public LanguageNotSupportedException(string message)
            : base(message)
        {
        }

        public LanguageNotSupportedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Passes the serialized state to Exception. The class adds no fields of its own.
        /// </summary>
        protected LanguageNotSupportedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
