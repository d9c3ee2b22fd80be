namespace Nordalix.Database.Administration.Core
{
    /// <summary>
    /// Thrown when a database cannot be saved, because the name is
    /// already used.
    /// </summary>
    public class DatabaseNameAlreadyExistsException : ItemAlreadyExistsException
    {
        /// <summary>
        /// The name.
        /// </summary>
        /// <param name="name">The name.</param>
        public DatabaseNameAlreadyExistsException(string name) :
            base("database", name)
        {
            
        }
    }
}
