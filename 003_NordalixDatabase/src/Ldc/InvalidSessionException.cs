using System;
using System.Runtime.Serialization;

namespace Nordalix.Database.Ldc
{
	/// <summary>
	/// An exception to be thrown if the application tries to connect to 
	/// an database with an invalid/non-existing session.
	/// </summary>
	[Serializable]
	public class InvalidSessionException : Exception
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="InvalidSessionException"/> class.
		/// </summary>
		public InvalidSessionException()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="InvalidSessionException"/> class.
		/// </summary>
		/// <param name="message">Error message.</param>
		public InvalidSessionException(string message) : base(message)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="InvalidSessionException"/> class.
		/// </summary>
		/// <param name="message">Error message.</param>
		/// <param name="innerException">Inner exception error message.</param>
		public InvalidSessionException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="InvalidSessionException"/> class.
		/// </summary>
		/// <param name="info">Serialization info.</param>
		/// <param name="context">Streaming context.</param>
		protected InvalidSessionException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
		#endregion
	}
}
