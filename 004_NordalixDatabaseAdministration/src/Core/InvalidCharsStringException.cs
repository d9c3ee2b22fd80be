using System;

namespace Nordalix.Database.Administration.Core
{
    /// <summary>
    /// Thrown when a string contains any of a specific set of invalud
    /// characters.
    /// </summary>
    public class InvalidCharsStringException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="InvalidCharsStringException"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        /// <param name="invalidChars">The invalid chars.</param>
        public InvalidCharsStringException(string name, string value,
                                           string invalidChars) :
            base(string.Format("The {0} '{1}' contains any of the invalid " +
                               "characters: {2}", name, value, invalidChars))
        {
        }
    }
}
