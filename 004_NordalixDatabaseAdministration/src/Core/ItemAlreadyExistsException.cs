namespace Nordalix.Database.Administration.Core
{
    /// <summary>
    /// The exception that is thrown when a particular item cannot
    /// be saved because it already exists.
    /// </summary>
    public class ItemAlreadyExistsException : ItemException
    {
        public ItemAlreadyExistsException() :
            base("The specified item already exists.")
        {
        }

        public ItemAlreadyExistsException(string itemType) :
            base(string.Format("The specified {0} already exists.", itemType))
        {
        }

        public ItemAlreadyExistsException(string itemType, string itemDescription) :
            base(string.Format("The specified {0} '{1}' already exists.",
                               itemType, itemDescription))
        {
        }
    }
}
