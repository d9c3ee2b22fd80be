namespace Nordalix.Database.Administration.Core
{
    /// <summary>
    /// The exception that is thrown when the name of an item is too long.
    /// </summary>
    public class NameTooLongException : DatabaseException
    {
        public NameTooLongException() :
            base("The name can have a maximum of 123 characters.")
        {
            
        }
    }
}
