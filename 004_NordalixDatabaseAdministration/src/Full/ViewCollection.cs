namespace Nordalix.Database.Administration.Full
{
    using System.Linq;
    using System.Xml.Linq;
    using Nordalix.Database.Administration.Core;
    using Nordalix.Database.Administration.Core.Meta;
    using Nordalix.Database.Administration.Core.Utils;
    using Nordalix.Database.Administration.Simple;

    /// <summary>
    /// Represents the View collection
    /// </summary>
    public class ViewCollection : FileCollection<View>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ViewCollection"/> class.
        /// </summary>
        /// <param name="database">The database.</param>
        internal ViewCollection(Database database)
            : base(database)
        {
        }

        /// <summary>
        /// Gets the id used when saving a file of this type
        /// </summary>
        protected override int FileTypeId
        {
            get { return 112; }
        }

        /// <summary>
        /// Adds and returns a new View.
        /// </summary>
        /// <returns>Reference to the added View.</returns>
        public View Add()
        {
            View item = new View(this.Database, this);

            this.Items.Add(item);
            _log.Info("Added view.");

            return item;
        }

        /// <summary>
        /// Creates an item.
        /// </summary>
        /// <param name="element">The element to load the item from.</param>
        /// <returns>The created item.</returns>
        protected override View CreateItem(XElement element)
        {
            return new View(this.Database, this, element);
        }
    }
}
