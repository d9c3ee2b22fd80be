using System;
using System.Collections.Generic;
using System.Text;

namespace Nordalix.Database.Administration.Core
{
    /// <summary>
    /// Base class for validation logic for items.
    /// </summary>
    public class TableValidationBase : ValidationBase
    {
        private static Utils.StringValidator _displayNameValidator;
        private static Utils.StringValidator _nameValidator;

        /// <summary>
        /// Gets the validator for DisplayName.
        /// </summary>
        /// <value>The validator.</value>
        public static Utils.StringValidator DisplayNameValidator
        {
            get
            {
                if (_displayNameValidator == null)
                {
                    _displayNameValidator = new Utils.StringValidator(Utils.StringValidateMode.RangeIsInvalid);
                    _displayNameValidator.AddChars('.');
                }

                return _displayNameValidator;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="Language"/>s used in validation.
        /// </summary>
        /// <value>An array of <see cref="Language"/>s.</value>
        protected Language[] Languages { get; set; }

        /// <summary>
        /// Gets the validator for Name.
        /// </summary>
        /// <value> The validator.</value>
        public static Utils.StringValidator NameValidator
        {
            get
            {
                if (_nameValidator == null)
                {
                    _nameValidator = new Utils.StringValidator();
                    _nameValidator.AddRange('a', 'z');
                    _nameValidator.AddRange('0', '9');
                    _nameValidator.AddChar('_');
                }

                return _nameValidator;
            }
        }

        /// <summary>
        /// Gets or sets the displayname of the existing tables.
        /// </summary>
        protected ILocaleString[] TablesDisplayNames { get; set; }

        /// <summary>
        /// Gets or sets the name of the existing tables.
        /// </summary>
        protected String[] TablesNames { get; set; }

        /// <summary>
        /// Validates the Displayname. Used both in Create and Edit action.
        /// </summary>
        /// <param name="value">The <c>Displayname</c> to validate.</param>
        public void ValidateDisplayName(ILocaleString value)
        {
            if (value == null || Languages == null)
            {
                return;
            }

            foreach (Language language in Languages)
            {
                this.ValidateDisplayName(language, value.GetString(language.Code));
            }
        }

        /// <summary>
        /// Validates the Displayname. Used both in Create and Edit action.
        /// </summary>
        /// <param name="language">The <c>Language</c> of the <c>Displayname</c> to validate.</param>
        /// <param name="value">The <c>Displayname</c> to validate.</param>
        public void ValidateDisplayName(Language language, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            if (!DisplayNameValidator.Validate(value))
            {
                throw new InvalidTableDisplayNameException(value, DisplayNameValidator.ToString());
            }

            if (this.TablesNames != null)
            {
                if (this.AnyStringsEquals(this.TablesNames, value))
                {
                    throw new TableDisplayNameConflictsNameException(value);
                }

                if (this.TablesDisplayNames != null &&
                    this.AnyLocaleStringContains(this.TablesDisplayNames, language.Code, value))
                {
                    throw new TableDisplayNameAlreadyExistsException(value, language.Code);
                }
            }
        }

        /// <summary>
        /// Validates the Name. Used both in Create and Edit action.
        /// </summary>
        /// <param name="value">The <c>Name</c> to validate.</param>
        public void ValidateName(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new TableNameIsNullException();
            }

            if (!NameValidator.Validate(value))
            {
                throw new InvalidTableNameException(value, NameValidator.ToString());
            }

            if (this.TablesNames != null)
            {
                if (this.AnyStringsEquals(this.TablesNames, value))
                {
                    throw new TableNameAlreadyExistsException(value);
                }

                if (this.TablesDisplayNames != null && this.Languages != null &&
                    this.AnyLocaleStringContains(this.TablesDisplayNames, this.Languages, value))
                {
                    throw new TableNameConflictsDisplayNameException(value);
                }
            }
        }
    }
}
