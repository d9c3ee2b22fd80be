namespace Nordalix.Database.Administration.Core
{
    /// <summary>
    /// Thrown when trying to perform an AD search with a version of
    /// Windows that does not support such a search.
    /// </summary>
    public class DomainDoesNotSupportUserSearchException : ActiveDirectoryException
    {
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="DomainDoesNotSupportUserSearchException"/> class.
        /// </summary>
        /// <param name="domain">The domain.</param>
        public DomainDoesNotSupportUserSearchException(string domain) :
            base(string.Format("The specified domain '{0}' does not support user " +
                               "search.", domain))
        {
        }
    }
}
