namespace Nordalix.Database.Administration.Core
{
    /// <summary>
    /// Thrown when trying to perform an AD search with a version of
    /// Windows that does not support such a search.
    /// </summary>
    public class DomainDoesNotSupportGroupSearchException : ActiveDirectoryException
    {
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="DomainDoesNotSupportGroupSearchException"/> class.
        /// </summary>
        /// <param name="domain">The domain.</param>
        public DomainDoesNotSupportGroupSearchException(string domain) :
            base(string.Format("The specified domain '{0}' does not support " +
                               "group search.", domain))
        {
        }
    }
}
