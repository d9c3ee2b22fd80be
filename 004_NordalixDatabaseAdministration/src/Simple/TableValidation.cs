/*
 * Prepares one table for name and display-name validation against the other tables, passing the
 * languages and the other tables' names to the base class.
 */
using System.Linq;

using Nordalix.Database.Administration.Core;

namespace Nordalix.Database.Administration.Simple
{
	public class TableValidation : TableValidationBase
	{
		/// <summary>
		/// Leaves Languages, Tables and Table null, so every Validate method does nothing.
		/// </summary>
		public TableValidation()
		{
		}

		public TableValidation(Language[] languages, Table[] tables, Table table)
		{
			if (languages == null)
				throw new LanguageCollectionIsNullException();

			if (tables == null)
				throw new TableCollectionIsNullException();

			if (table == null)
				throw new TableIsNullException();

			Languages = languages;
			Table = table;
			// The table is excluded by Id so it does not clash with its own name.
			Tables = tables.Where(t => t.Id != table.Id).ToArray();
			TablesNames = Tables.Select(t => t.Name).ToArray();
			TablesDisplayNames = Tables.Select(t => t.DisplayName).ToArray();
		}

		private Table Table { get; set; }
		private Table[] Tables { get; set; }

		public void Validate()
		{
			if (Languages != null && Tables != null && Table != null)
			{
				ValidateName();
				ValidateDisplayName();
			}
		}

		public void ValidateDisplayName()
		{
			if (Table != null)
			{
				ValidateDisplayName(Table.DisplayName);
			}
		}

		public void ValidateName()
		{
			if (Table != null)
			{
				ValidateName(Table.Name);
			}
		}
	}
}
