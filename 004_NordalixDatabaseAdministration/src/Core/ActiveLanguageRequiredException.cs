namespace Nordalix.Database.Administration.Core
{
	/// <summary>
	/// Thrown during database creation.
	/// Thrown if no active languages are provided for a new database.
	/// </summary>
	public class ActiveLanguageRequiredException : LanguageException
	{
		/// <summary>
		/// Initialises a new instance of this class.
		/// </summary>
		public ActiveLanguageRequiredException()
			: base("A default language must be specified.")
		{
		}
	}
}
