namespace Nordalix.Database.Administration.Core
{
    /// <summary>
    /// Thrown when a database cannot be saved because the database name
    /// has not been specified.
    /// </summary>
    public class DatabaseNameIsNullException : NullStringException
    {
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="DatabaseNameIsNullException"/> class.
        /// </summary>
        public DatabaseNameIsNullException() :
            base("database name")
        {
            
        }
    }
}
