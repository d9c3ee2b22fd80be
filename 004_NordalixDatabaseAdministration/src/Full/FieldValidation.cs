/*
 * Prepares one field for name and display-name validation against the other fields of its table.
 * The constructor checks the field, table, database, language collection and at least one active
 * language in that order, and throws for the first one missing. It then fills the base class's
 * Languages and name lists. Validate runs the name and display-name checks, and the separator
 * check is a separate call.
 */
using System.Linq;

using Nordalix.Database.Administration.Core;

namespace Nordalix.Database.Administration.Full
{
	public class FieldValidation : FieldValidationBase
	{
		public FieldValidation(Field field)
		{
			if (field == null)
				throw new FieldIsNullException();

			if (field.Table == null)
				throw new TableIsNullException();

			if (field.Database == null)
				throw new DatabaseIsNullException();

			if (field.Database.Languages == null)
				throw new LanguageCollectionIsNullException();

			if (field.Database.Languages.ActiveLanguages.Length == 0)
				throw new ActiveLanguageRequiredException();

			Languages = field.Database.Languages.ActiveLanguages;
			Field = field;
			// The field itself is excluded by Id, so it is not reported as clashing with its own
			// name.
			Fields = Field.Table.Fields.ToArray().Where(f => f.Id != field.Id).ToArray();
			FieldsNames = Fields.Select(f => f.Name).ToArray();
			FieldsDisplayNames = Fields.Select(f => f.DisplayName).ToArray();
			// Only fields with a positive 'separator' attribute contribute; a 'separatorlocalname'
			// value that is not an ILocaleString becomes a null entry.
			SeparatorDisplayNames = Fields.Where(f => f.GetAttribute("separator", 0) > 0).Select(f => f.GetAttribute("separatorlocalname", null) as ILocaleString).ToArray();
		}

		private Field Field { get; set; }
		private Field[] Fields { get; set; }

		public void Validate()
		{
			ValidateName();
			ValidateDisplayName();
		}

		public void ValidateDisplayName()
		{
			if (Field != null)
			{
				ValidateDisplayName(Field.DisplayName);
			}
		}

		public void ValidateName()
		{
			if (Field != null)
			{
				ValidateName(Field.Name);
			}
		}

		public void ValidateSeparatorDisplayName()
		{
			if (Field != null)
			{
				var localName = Field.GetAttribute("separatorlocalname", null) as ILocaleString;

				if (localName != null)
				{
					ValidateSeparatorDisplayName(localName);
				}
			}
		}
	}
}
