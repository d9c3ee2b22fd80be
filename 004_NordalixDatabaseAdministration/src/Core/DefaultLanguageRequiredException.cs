namespace Nordalix.Database.Administration.Core
{
	/// <summary>
	/// Thrown during database creation.
	/// Thrown if a default language is not provided for a new database.
	/// </summary>
	public class DefaultLanguageRequiredException : LanguageException
	{
		/// <summary>
		/// Initialises a new instance of this class.
		/// </summary>
		public DefaultLanguageRequiredException()
			: base("A database must have default language specified.")
		{
		}
	}
}
