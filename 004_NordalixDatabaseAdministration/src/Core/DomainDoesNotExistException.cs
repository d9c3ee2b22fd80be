namespace Nordalix.Database.Administration.Core
{
    /// <summary>
    /// Thrown when no specified domain exists.
    /// </summary>
    public class DomainDoesNotExistException : ActiveDirectoryException
    {
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="DomainDoesNotExistException"/> class.
        /// </summary>
        /// <param name="domain">The domain.</param>
        public DomainDoesNotExistException(string domain) :
            base(string.Format("The specified domain '{0}' does not exist.",
                               domain))
        {
        }
    }
}
