namespace Nordalix.Database.Administration.Core
{
	/// <summary>
	/// Thrown if the language array is empty during database creation.
	/// </summary>
	public class LanguageCollectionIsNullException : LanguageException
	{
		/// <summary>
		/// Initialises a new instance of this class.
		/// </summary>
		public LanguageCollectionIsNullException()
			: base("The language collections is null or empty.")
		{
		}
	}
}
