using System;

namespace Nordalix.Database.Administration.Core
{
    /// <summary>
    /// The exception that is thrown when an operation concerning Windows users
    /// and groups fails.
    /// </summary>
    public class ActiveDirectoryException : Exception
    {
        public ActiveDirectoryException(string message) :
            base(message)
        {
        }

        public ActiveDirectoryException(Exception innerException) :
            base(innerException.Message, innerException)
        {
        }

        public ActiveDirectoryException(string message, Exception innerException) :
            base(message, innerException)
        {
        }
    }
}
