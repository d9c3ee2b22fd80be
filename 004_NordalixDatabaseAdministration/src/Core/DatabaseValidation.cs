using Nordalix.Database.Administration.Core.Utils;

namespace Nordalix.Database.Administration.Core
{
	/// <summary>
	/// Provides methods for validating database creation data.
	/// </summary>
	public class DatabaseValidation
	{
		private static StringValidator _initialCatalogValidator;
		private static StringValidator _nameValidator;

		/// <summary>
		/// Gets the <see cref="StringValidator"/> for the <paramref name="InitialCatalog"/> parameter.
		/// </summary>
		public static StringValidator InitialCatalogValidator
		{
			get
			{
				if (DatabaseValidation._initialCatalogValidator == null)
				{
					StringValidator validator = new StringValidator();
					validator.AddRange('a', 'z');
					validator.AddRange('0', '9');
					validator.AddChar('_');
					DatabaseValidation._initialCatalogValidator = validator;
				}

				return _initialCatalogValidator;
			}
		}

		/// <summary>
		/// Gets the <see cref="StringValidator"/> for the <paramref name="Name"/> parameter.
		/// </summary>
		public static StringValidator NameValidator
		{
			get
			{
				if (DatabaseValidation._nameValidator == null)
				{
					StringValidator validator = new StringValidator(StringValidateMode.RangeIsInvalid);
					validator.AddChars('\\', '/', ':', '*', '?', '"', '<', '>', '|', '.');
					DatabaseValidation._nameValidator = validator;
				}

				return _nameValidator;
			}
		}

		/// <summary>
		/// Validates the specified <paramref name="request"/>.
		/// </summary>
		/// <param name="request">The request.</param>
		public void Validate(AddDatabaseRequest request)
		{
			if (request == null)
			{
				throw new AddDatabaseRequestIsNullException();
			}

			this.ValidateName(request.Name);
			this.ValidateDataSource(request.DataSource);
			this.ValidateInitialCatalog(request.InitialCatalog);
			this.ValidateCollation(request);
			this.ValidateLanguages(request.Languages);
		}

		/// <summary>
		/// Validates the <paramref name="request"/>.
		/// </summary>
		/// <param name="request">The <see cref="AddDatabaseRequest"/> instance to validate.</param>
		public void ValidateCollation(AddDatabaseRequest request)
		{
			if (request == null)
			{
				throw new AddDatabaseRequestIsNullException();
			}

			if (string.IsNullOrEmpty(request.Collation))
			{
				throw new CollationIsNullException();
			}

			if (request.Languages.Lookup(request.Collation) == null)
			{
				throw new CollationNotSupportedException(request.Collation);
			}
		}

		/// <summary>
		/// Validates the <paramref name="value"/>.
		/// </summary>
		/// <param name="value">The value to validate.</param>
		public void ValidateDataSource(string value)
		{
			if (string.IsNullOrWhiteSpace(value))
			{
				throw new DataSourceIsNullException();
			}
		}

		/// <summary>
		/// Validates the <paramref name="value"/>.
		/// </summary>
		/// <param name="value">The value to validate.</param>
		/// <exception cref="InitialCatalogIsNullException">The initial catalog is null.</exception>
		/// <exception cref="NameTooLongException">The initial catalog is too long.</exception>
		/// <exception cref="InvalidInitialCatalogException">The initial catalog is not valid.</exception>
		public void ValidateInitialCatalog(string value)
		{
			if (string.IsNullOrWhiteSpace(value))
			{
				throw new InitialCatalogIsNullException();
			}

			if (value.Length > 123)
			{
				throw new NameTooLongException();
			}

			if (DatabaseValidation.InitialCatalogValidator.Validate(value) == false)
			{
				throw new InvalidInitialCatalogException(value, DatabaseValidation.InitialCatalogValidator.ToString());
			}
		}

		/// <summary>
		/// Validates the <paramref name="languages"/>.
		/// </summary>
		/// <param name="languages">The <see cref="LanguageCollection"/> to validate.</param>
		public void ValidateLanguages(LanguageCollection languages)
		{
			if (languages.ActiveLanguages.Length <= 0)
			{
				throw new ActiveLanguageRequiredException();
			}
		}

		/// <summary>
		/// Validates the <paramref name="request"/>.
		/// </summary>
		/// <param name="request">The <see cref="AddDatabaseRequest"/> instance to validate.</param>
		public void ValidateLoginSettings(AddDatabaseRequest request)
		{
			if (request == null)
			{
				throw new AddDatabaseRequestIsNullException();
			}

			if (request.AllowLimeLogin == false &&
				request.AllowWindowsLogin == false)
			{
				throw new AllowedLoginIsRequiredException();
			}
		}

		/// <summary>
		/// Validates the specified <paramref name="value"/> as a database name.
		/// </summary>
		/// <param name="value">The value to validate.</param>
		/// <exception cref="DatabaseNameIsNullException">The name is null.</exception>
		/// <exception cref="NameTooLongException">The name is too long.</exception>
		/// <exception cref="InvalidDatabaseNameException">The name is invalid.</exception>
		public void ValidateName(string value)
		{
			if (string.IsNullOrWhiteSpace(value))
			{
				throw new DatabaseNameIsNullException();
			}

			if (value.Length > 123)
			{
				throw new NameTooLongException();
			}

			if (DatabaseValidation.NameValidator.Validate(value) == false)
			{
				throw new InvalidDatabaseNameException(value, DatabaseValidation.NameValidator.ToString());
			}
		}
	}
}
