namespace Nordalix.Database.Administration.Core
{
    /// <summary>
    /// Thrown when an initial catalog value is invalid, i.e. it contains
    /// any character that is not valid.
    /// </summary>
    public class InvalidInitialCatalogException : ValidCharsStringException
    {
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="InvalidInitialCatalogException"/> class.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="validChars">The valid chars.</param>
        public InvalidInitialCatalogException(string value, string validChars) :
            base("intialcatalog value", value, validChars)
        {
        }
    }
}
