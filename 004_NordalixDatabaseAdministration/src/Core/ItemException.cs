using System;

namespace Nordalix.Database.Administration.Core
{
    /// <summary>
    /// The exception that is thrown when something concerning an item fails.
    /// </summary>
    public class ItemException : Exception
    {
        public ItemException(string message) :
            base(message)
        {
        }
        
        public ItemException(Exception innerException) :
            base(innerException.Message, innerException)
        {
        }

        public ItemException(string message, Exception innerException) :
            base(message, innerException)
        {
        }
    }
}
