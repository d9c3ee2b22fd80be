/*
 * Defines the exceptions raised for general item operations: adding, deleting system items,
 * applying a new id, duplicate additions, lookups, template support and unexpected item state.
 * Each class derives from ItemException and fills a fixed sentence with the item type as text,
 * plus an id, a description or states when the caller has them. The overloads add detail step by
 * step, so a caller picks the richest form its data allows.
 */
namespace Nordalix.Database.Administration.Core
{
    /// <summary>
    /// Each overload forwards the inner exception, so its text travels with the failure; itemType
    /// is inserted as a plain word such as a type name.
    /// </summary>
    public class AddItemException : ItemException
    {
        public AddItemException(string itemType, System.Exception innerException)
            : base(string.Format("Failed to add {0}.", itemType), innerException)
        {
        }

        public AddItemException(string itemType, int itemId, System.Exception innerException)
            : base(string.Format("Failed to add {0} with id '{1}'.", itemType, itemId), innerException)
        {
        }

        public AddItemException(string itemType, string itemDescription, System.Exception innerException)
            : base(string.Format("Failed to add {0} '{1}'.", itemType, itemDescription), innerException)
        {
        }
    }

    public class ApplyIdMismatchException : ItemException
    {
        /// <summary>
        /// Arguments and placeholders are reordered: (currentId 5, oldId 3, newId 7) gives "Failed
        /// to apply the new id '7' because the old id '3' does match the current id '5'."
        /// </summary>
        public ApplyIdMismatchException(int currentId, int oldId, int newId)
            : base(string.Format("Failed to apply the new id '{2}' because the old id '{1}' does match the current id '{0}'.", currentId, oldId, newId))
        {
        }
    }

    /// <summary>
    /// Covers both id-based and description-based identification of the system item that was not
    /// deleted.
    /// </summary>
    public class DeleteSystemItemException : ItemException
    {
        public DeleteSystemItemException(string itemType, int itemId)
            : base(string.Format("The system {0} with id '{1}' cannot be deleted.", itemType, itemId))
        {
        }

        public DeleteSystemItemException(string itemType, string itemDescription)
            : base(string.Format("The system {0} '{1}' cannot be deleted.", itemType, itemDescription))
        {
        }
    }

    public class ItemAlreadyAddedException : ItemException
    {
        public ItemAlreadyAddedException()
            : base("An item of specified type has already been added.")
        {
        }

        public ItemAlreadyAddedException(string itemType)
            : base(string.Format("An item of type {0} has already been added.", itemType))
        {
        }

        public ItemAlreadyAddedException(string itemType, int itemId)
            : base(string.Format("An item of type {0} with id '{1}' has already been added.", itemType, itemId))
        {
        }
    }

    public class ItemDoesNotExistException : ItemException
    {
        public ItemDoesNotExistException()
            : base("The specified item does not exist.")
        {
        }

        public ItemDoesNotExistException(string itemType)
            : base(string.Format("The specified {0} does not exist.", itemType))
        {
        }

        public ItemDoesNotExistException(string itemType, int itemId)
            : base(string.Format("The specified {0} with id '{1}' does not exist.", itemType, itemId))
        {
        }

        public ItemDoesNotExistException(string itemType, string itemDescription)
            : base(string.Format("The specified {0} '{1}' does not exist.", itemType, itemDescription))
        {
        }
    }


    public class ItemDoesNotSupportTemplatesException : ItemException
    {
        /// <summary>
        /// Reads item.Owner for the message, so a null item throws NullReferenceException in the
        /// constructor.
        /// </summary>
        public ItemDoesNotSupportTemplatesException(SimpleItem item)
            : base(string.Format("Items where owner is '{0}' does not support templates.", item.Owner))
        {
        }
    }


    /// <summary>
    /// The first three overloads reuse the "does not exist" wording; only the state overloads
    /// report an actual versus expected state.
    /// </summary>
    public class ItemStateException : ItemException
    {
        public ItemStateException()
            : base("The specified item does not exist.")
        {
        }

        public ItemStateException(string itemType)
            : base(string.Format("The specified {0} does not exist.", itemType))
        {
        }

        public ItemStateException(string itemType, string itemDescription)
            : base(string.Format("The specified {0} '{1}' does not exist.", itemType, itemDescription))
        {
        }

        /// <summary>
        /// Both states are formatted with their ToString, for example "The state of the field item
        /// is 'New' but 'Saved' is expected." when those are the values passed.
        /// </summary>
        public ItemStateException(string itemType, ItemState itemState, ItemState expectedItemsState)
            : base(string.Format("The state of the {0} item is '{1}' but '{2}' is expected.", itemType, itemState, expectedItemsState))
        {
        }

        public ItemStateException(string itemType, int itemId, ItemState itemState, ItemState expectedItemState)
            : base(string.Format("The state of the {0} item with id '{1}' is '{2}' but '{3}' is expected.", itemType, itemId, itemState, expectedItemState))
        {
        }
    }
}
