/*
 * Holds the database's report files on top of FileCollection. It supplies a fixed file type id and
 * a factory that builds Report items from XML elements. Add creates a blank report, places it in
 * Items and logs it.
 */
using System.Xml.Linq;
using Nordalix.Database.Administration.Core;

namespace Nordalix.Database.Administration.Full
{
    /// <summary>
    /// Collection of reports in a database.
    /// </summary>
    public class ReportCollection :
        FileCollection<Report>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReportCollection" /> class.
        /// </summary>
        /// <param name="database">
        /// The database that the collection is associated with.
        /// </param>
        internal ReportCollection(Database database)
            : base(database)
        {
        }
        #region Properties

        protected override int FileTypeId
        {
            get
            {
                // A fixed value returned unchanged by every instance.
                return 114;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Adds a new <see cref="Report"/> to the collection.
        /// </summary>
        /// <returns>
        /// The newly added <see cref="Report"/>.
        /// </returns>
        public Report Add()
        {
            // There is no try block here. An exception from the constructor propagates unwrapped,
            // and nothing is added.
            Report item = new Report(this.Database, this);
            this.Items.Add(item);

            ReportCollection._log.Info("Added report.");

            return item;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Report"/> class.
        /// </summary>
        /// <param name="element">
        /// The element that describes the list item.
        /// </param>
        /// <returns>
        /// The correct <see cref="Report"/>
        /// </returns>
        protected override Report CreateItem(XElement element)
        {
            return new Report(this.Database, this, element);
        }
        #endregion
    }
}
