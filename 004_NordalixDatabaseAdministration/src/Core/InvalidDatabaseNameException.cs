namespace Nordalix.Database.Administration.Core
{
    /// <summary>
    /// Thrown when a database cannot be created or saved because the name
    /// contains invalid characters.
    /// </summary>
    public class InvalidDatabaseNameException : InvalidCharsStringException
    {
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="InvalidDatabaseNameException"/> class.
        /// </summary>
        /// <param name="value">The database name.</param>
        /// <param name="invalidChars">The invalid chars.</param>
        public InvalidDatabaseNameException(string value, string invalidChars) :
            base("database name", value, invalidChars)
        {

        }
    }
}
