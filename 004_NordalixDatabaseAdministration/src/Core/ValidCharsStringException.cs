using System;

namespace Nordalix.Database.Administration.Core
{
    /// <summary>
    /// Thrown when a string value contains any invalid character.
    /// </summary>
    public class ValidCharsStringException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="ValidCharsStringException"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        /// <param name="validChars">The valid chars.</param>
        public ValidCharsStringException(string name, string value, string validChars)
            : base(string.Format("The {0} '{1}' contains invalid characters. " +
                                 "Valid characters are: {2}", name, value,
                                 validChars))
        {

        }
    }
}
