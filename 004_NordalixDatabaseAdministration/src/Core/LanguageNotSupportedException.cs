namespace Nordalix.Database.Administration.Core
{
	/// <summary>
	/// Thrown if a provided language is not supported.
	/// </summary>
	public class LanguageNotSupportedException : LanguageException
	{
		/// <summary>
		/// Initialises a new instance of this class.
		/// </summary>
		/// <param name="language">The provided language that is not supported.</param>
		public LanguageNotSupportedException(string language)
			: base(string.Format("The language code '{0}' is not supported.", language))
		{
		}
	}
}
