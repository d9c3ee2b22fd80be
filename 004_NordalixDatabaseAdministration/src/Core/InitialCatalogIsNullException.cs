namespace Nordalix.Database.Administration.Core
{
    /// <summary>
    /// Thrown when a database cannot be created because the initial catalog
    /// value is not specified.
    /// </summary>
    public class InitialCatalogIsNullException : NullStringException
    {
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="InitialCatalogIsNullException"/> class.
        /// </summary>
        public InitialCatalogIsNullException() :
            base("initialcatalog value")
        {
            
        }
    }
}
