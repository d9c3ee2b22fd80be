using System;

namespace Nordalix.Database.Administration.Core
{
	/// <summary>
	/// Thrown if attribute related exceptions occur.
	/// </summary>
	public class AttributeException : Exception
	{
		/// <summary>
		/// Initialises a new instance of this class.
		/// </summary>
		/// <param name="message">A preformatted message.</param>
		public AttributeException(string message)
			: base(message)
		{
		}

		/// <summary>
		/// Initialises a new instance of this class.
		/// </summary>
		/// <param name="message">A preformatted message.</param>
		/// <param name="innerException">An inner exception.</param>
		public AttributeException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
