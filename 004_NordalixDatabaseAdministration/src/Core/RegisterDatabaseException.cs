using System;

namespace Nordalix.Database.Administration.Core
{
    /// <summary>
    /// Thrown when a new database could not be created.
    /// </summary>
    public class RegisterDatabaseException : DatabaseException
    {
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="RegisterDatabaseException"/> class.
        /// </summary>
        /// <param name="innerException">The inner exception.</param>
        public RegisterDatabaseException(Exception innerException) :
            base("Failed to register LIME Pro Server database.", innerException)
        {
            
        }
    }
}
