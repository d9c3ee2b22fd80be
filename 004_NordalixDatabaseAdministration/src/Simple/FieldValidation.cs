using System.Linq;
using Nordalix.Database.Administration.Core;

namespace Nordalix.Database.Administration.Simple
{
	public class FieldValidation : FieldValidationBase
	{

		#region Constructors

		/// <summary>
		/// Empty validator, use when only validating a value, e.g. language code.
		/// </summary>
		public FieldValidation()
		{
		}

		/// <summary>
		/// Validator for a field against the other fields of its table.
		/// </summary>
		/// <param name="languages"></param>
		/// <param name="fields"></param>
		/// <param name="field"></param>
		/// <exception cref="LanguageCollectionIsNullException"></exception>
		/// <exception cref="FieldCollectionIsNullException"></exception>
		public FieldValidation(Language[] languages, Field[] fields, Field field)
		{
			if (languages == null)
			{
				throw new LanguageCollectionIsNullException();
			}

			if (fields == null)
			{
				throw new FieldCollectionIsNullException();
			}

			Languages = languages;
			Field = field;

			Fields = fields
				.Where(f => field == null || f.Table == field.Table && f.Id != field.Id)
				.ToArray();

			FieldsNames = Fields.Select(f => f.Name).ToArray();

			FieldsDisplayNames = Fields.Select(f => (ILocaleString)f.DisplayName).ToArray();
			SeparatorDisplayNames = Fields
				.Where(f => f.GetAttribute("separator", 0) > 0)
				.Select(f => f.GetAttribute("separatorlocalname", null) as ILocaleString).ToArray();
		}

		#endregion // Constructors


		#region Properties

		/// <summary>
		/// Get or set the field to validate against Fields.
		/// </summary>
		private Field Field
		{
			get;
			set;
		}

		/// <summary>
		/// List of fields to validate existance against.
		/// </summary>
		private Field[] Fields
		{
			get;
			set;
		}

		#endregion


		#region Methods

		/// <summary>
		/// Validate the field DisplayName aginst the FieldsDisplayNames and the FieldsNames.
		/// </summary>
		/// <exception cref="InvalidFieldDisplayNameException"></exception>
		/// <exception cref="FieldDisplayNameConflictsNameException"></exception>
		/// <exception cref="FieldDisplayNameAlreadyExistsException"></exception>
		public void ValidateDisplayName()
		{
			if (Field != null)
			{
				ValidateDisplayName((ILocaleString)Field.DisplayName);
			}
		}

		/// <summary>
		/// Validate the field Name.
		/// </summary>
		/// <exception cref="FieldNameIsNullException"></exception>
		/// <exception cref="SystemFieldNameConflictException"></exception>
		/// <exception cref="InvalidFieldNameFirstCharException"></exception>
		/// <exception cref="InvalidFieldNameException"></exception>
		/// <exception cref="FieldNameAlreadyExistsException"></exception>
		/// <exception cref="FieldNameConflictsDisplayNameException"></exception>
		public void ValidateName()
		{
			if (Field != null)
			{
				ValidateName(Field.Name);
			}
		}

		/// <summary>
		/// Validate the field separator display name.
		/// </summary>
		/// <exception cref="SeparatorDisplayNameAlreadyExistsException"></exception>
		public void ValidateSeparatorDisplayName()
		{
			if (Field != null)
			{
				var value = Field.GetAttribute("separatorlocalname", null) as ILocaleString;
				if (value != null)
				{
					ValidateSeparatorDisplayName(value);
				}
			}
		}

		#endregion // Methods
	}
}
