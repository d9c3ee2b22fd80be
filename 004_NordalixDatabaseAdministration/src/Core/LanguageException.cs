using System;

namespace Nordalix.Database.Administration.Core
{
	/// <summary>
	/// Thrown if an exception related to languages is encountered.
	/// </summary>
	public class LanguageException : Exception
	{
		/// <summary>
		/// Initialises a new instance of this class.
		/// </summary>
		/// <param name="message">A pre-formatted message.</param>
		public LanguageException(string message)
			: base(message)
		{
		}

		/// <summary>
		/// Initialises a new instance of this class, based on the <paramref name="innerException" />
		/// </summary>
		/// <param name="innerException">The inner exception.</param>
		public LanguageException(Exception innerException)
			: base(innerException.Message, innerException)
		{
		}

		/// <summary>
		/// Initialises a new instance of this class, based on the <paramref name="innerException" />
		/// and a pre-formatted message.
		/// </summary>
		/// <param name="message">A pre-formatted message.</param>
		/// <param name="innerException">The inner exception.</param>
		public LanguageException(string message, Exception innerException)
			: base(string.Format("{0}\n{1}", message, innerException.Message), innerException)
		{
		}
	}
}
