using System.Linq;
using Nordalix.Database.Administration.Core.Utils;

namespace Nordalix.Database.Administration.Core
{
	public class FieldValidationBase : ValidationBase
	{

		#region Static validators

		private static StringValidator _displayNameValidator;
		private static StringValidator _nameFirstCharValidator;
		private static StringValidator _nameValidator;

		#endregion // Static valdiators

		#region Properties

		/// <summary>
		/// Get the display name validator.
		/// </summary>
		public static StringValidator DisplayNameValidator
		{
			get
			{
				if (_displayNameValidator != null)
				{
					return _displayNameValidator;
				}

				_displayNameValidator = new StringValidator(StringValidateMode.RangeIsInvalid);
				_displayNameValidator.AddChars('.');

				return _displayNameValidator;
			}
		}

		/// <summary>
		/// Set the languages to validate different locales against.
		/// </summary>
		protected Language[] Languages
		{
			get;
			set;
		}

		/// <summary>
		/// Get the first char validator.
		/// </summary>
		public static StringValidator NameFirstCharValidator
		{
			get
			{
				if (_nameFirstCharValidator != null)
				{
					return _nameFirstCharValidator;
				}

				_nameFirstCharValidator = new StringValidator();
				_nameFirstCharValidator.AddRange('a', 'z');
				_nameFirstCharValidator.AddChar('_');

				return _nameFirstCharValidator;
			}
		}

		/// <summary>
		/// Get the name validator.
		/// </summary>
		public static StringValidator NameValidator
		{
			get
			{
				if (_nameValidator != null)
				{
					return _nameValidator;
				}

				_nameValidator = new StringValidator();
				_nameValidator.AddRange('a', 'z');
				_nameValidator.AddRange('0', '9');
				_nameValidator.AddChar('_');

				return _nameValidator;
			}
		}

		/// <summary>
		/// Set the existing fields display names to validate against.
		/// </summary>
		protected ILocaleString[] FieldsDisplayNames
		{
			get;
			set;
		}

		/// <summary>
		/// Set the existing fields names to validate against.
		/// </summary>
		protected string[] FieldsNames
		{
			get;
			set;
		}

		/// <summary>
		/// Set the existing separator display names to validate against.
		/// </summary>
		protected ILocaleString[] SeparatorDisplayNames
		{
			get;
			set;
		}

		#endregion // Properties


		#region Methods

		/// <summary>
		/// Validate a value as a display name.
		/// </summary>
		/// <param name="value"></param>
		/// <exception cref="InvalidFieldDisplayNameException"></exception>
		/// <exception cref="FieldDisplayNameConflictsNameException"></exception>
		/// <exception cref="FieldDisplayNameAlreadyExistsException"></exception>
		public void ValidateDisplayName(ILocaleString value)
		{
			if (value == null || Languages == null)
			{
				return;
			}

			foreach (var language in Languages)
			{
				ValidateDisplayName(language, value.GetString(language.Code));
			}
		}

		/// <summary>
		/// Validate a value as a display name.
		/// </summary>
		/// <param name="value"></param>
		/// <param name="language"></param>
		/// <exception cref="InvalidFieldDisplayNameException"></exception>
		/// <exception cref="FieldDisplayNameConflictsNameException"></exception>
		/// <exception cref="FieldDisplayNameAlreadyExistsException"></exception>
		public void ValidateDisplayName(Language language, string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return;
			}

			if (!DisplayNameValidator.Validate(value))
			{
				throw new InvalidFieldDisplayNameException(value, DisplayNameValidator.ToString());
			}

			if (FieldsNames == null)
			{
				return;
			}

			if (AnyStringsEquals(FieldsNames, value))
			{
				throw new FieldDisplayNameConflictsNameException(value);
			}

			if (FieldsDisplayNames == null)
			{
				return;
			}

			if (AnyLocaleStringContains(FieldsDisplayNames, language.Code, value))
			{
				throw new FieldDisplayNameAlreadyExistsException(value, language.Code);
			}
		}

		/// <summary>
		/// Validate a value as a name.
		/// </summary>
		/// <param name="value"></param>
		/// <exception cref="FieldNameIsNullException"></exception>
		/// <exception cref="SystemFieldNameConflictException"></exception>
		/// <exception cref="InvalidFieldNameFirstCharException"></exception>
		/// <exception cref="InvalidFieldNameException"></exception>
		/// <exception cref="FieldNameAlreadyExistsException"></exception>
		/// <exception cref="FieldNameConflictsDisplayNameException"></exception>
		public virtual void ValidateName(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				throw new FieldNameIsNullException();
			}

			switch (value.ToLower())
			{
				case "status":
				case "createduser":
				case "createdtime":
				case "timestamp":
				case "rowguid":
					throw new SystemFieldNameConflictException(value);
			}

			if (!NameFirstCharValidator.Validate(value.ToCharArray().First()))
			{
				throw new InvalidFieldNameFirstCharException(value, NameFirstCharValidator.ToString());
			}

			if (!NameValidator.Validate(value))
			{
				throw new InvalidFieldNameException(value, NameValidator.ToString());
			}

			if (FieldsNames == null)
			{
				return;
			}

			if (AnyStringsEquals(FieldsNames, value))
			{
				throw new FieldNameAlreadyExistsException(value);
			}

			if (FieldsDisplayNames == null)
			{
				return;
			}

			if (Languages == null)
			{
				return;
			}

			foreach (var language in Languages.Where(language => AnyLocaleStringContains(FieldsDisplayNames, language.Code, value)))
			{
				throw new FieldNameConflictsDisplayNameException(value, language.Code);
			}
		}

		/// <summary>
		/// Validate a value as a separator display name.
		/// </summary>
		/// <param name="value"></param>
		/// <exception cref="SeparatorDisplayNameAlreadyExistsException"></exception>
		public virtual void ValidateSeparatorDisplayName(ILocaleString value)
		{
			if (value == null || Languages == null)
			{
				return;
			}

			foreach (var language in Languages)
			{
				ValidateSeparatorDisplayName(language, value.GetString(language.Code));
			}
		}

		/// <summary>
		/// Validate a value as a separator display name.
		/// </summary>
		/// <param name="value"></param>
		/// <param name="language"></param>
		/// <exception cref="SeparatorDisplayNameAlreadyExistsException"></exception>
		public virtual void ValidateSeparatorDisplayName(Language language, string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return;
			}

			if (SeparatorDisplayNames == null)
			{
				return;
			}

			if (AnyLocaleStringContains(SeparatorDisplayNames, language.Code, value))
			{
				throw new SeparatorDisplayNameAlreadyExistsException(value, language.Code);
			}
		}

		#endregion // Methods
	}
}
