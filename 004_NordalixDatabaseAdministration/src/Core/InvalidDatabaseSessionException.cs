using System;

namespace Nordalix.Database.Administration.Core
{
    /// <summary>
    /// Thrown when a session is expired or otherwise invalid.
    /// </summary>
    public class InvalidDatabaseSessionException : DatabaseException
    {
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="InvalidDatabaseSessionException"/> class.
        /// </summary>
        public InvalidDatabaseSessionException() :
            base("You session is invalid. It may have timed out or " +
                 "it may have been taken over by another user.")
        {
            
        }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="InvalidDatabaseSessionException"/> class.
        /// </summary>
        /// <param name="innerException">The inner exception.</param>
        public InvalidDatabaseSessionException(Exception innerException) :
            base(string.Format("You session is invalid.\n{0}",
                               innerException.Message),
                 innerException)
        {
            
        }
    }
}
