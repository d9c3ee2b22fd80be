/*
 * Checks one Table against the other tables in its collection. The constructor rejects a missing
 * table, table collection, database or language collection, and an empty active-language list. It
 * then takes a one-time snapshot of the active languages and of the other tables' names and
 * display names. Changes made to the collection after construction are not seen. Validate runs the
 * base class name check before the display-name check, so a name error is thrown first.
 */
using System.Linq;
using Nordalix.Database.Administration.Core;
using Nordalix.Database.Administration.Core.Utils;

namespace Nordalix.Database.Administration.Full
{
	/// <summary>
    /// Defines validation logic for the <c>Table</c> item.
	/// </summary>
    public class TableValidation : TableValidationBase
	{
        /// <summary>
        /// Initializes a new instance of the <see cref="TableValidation"/> class.
        /// </summary>
        /// <param name="table">The <c>Table</c> for validation.</param>
        public TableValidation(Table table)
		{
            if (table == null)
            {
                throw new TableIsNullException();
            }

            if (table.Tables == null)
            {
                throw new TableCollectionIsNullException();
            }

            if (table.Database == null)
            {
                throw new DatabaseIsNullException();
            }

            if (table.Database.Languages == null)
            {
                throw new LanguageCollectionIsNullException();
            }

            // The base display-name check loops over Languages, so with no active languages it
            // would check nothing.
            if (table.Database.Languages.ActiveLanguages.Length == 0)
            {
                throw new ActiveLanguageRequiredException();
            }

            this.Languages = table.Database.Languages.ActiveLanguages;
            this.Table = table;
            // Leaving out the table's own Id keeps an edited table from clashing with its own
            // stored name and display name.
            this.Tables = this.Table.Tables.ToArray().Where(t => t.Id != table.Id).ToArray();
			this.TablesNames = this.Tables.Select(t => t.Name).ToArray();
            this.TablesDisplayNames = this.Tables.Select(t => t.DisplayName).ToArray();
		}

        #region Properties

        private Table Table { get; set; }
		private Table[] Tables { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Validates the <c>Table</c>.
        /// </summary>
        public void Validate()
        {
            this.ValidateName();
            this.ValidateDisplayName();
        }

        /// <summary>
        /// Validates the displayname.
        /// </summary>
        public void ValidateDisplayName()
        {
            if (this.Table != null)
            {
                // A null display name passes, because the base overload returns at once.
                this.ValidateDisplayName(this.Table.DisplayName);
            }
        }

        /// <summary>
        /// Validates the name.
        /// </summary>
        public void ValidateName()
        {
            if (this.Table != null)
            {
                this.ValidateName(this.Table.Name);
            }
        }

        #endregion
	}
}
