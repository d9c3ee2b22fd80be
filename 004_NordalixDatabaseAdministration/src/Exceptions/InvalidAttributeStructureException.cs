using System;
using System.Runtime.Serialization;

namespace Nordalix.Database.Administration.Exceptions
{
    /// <summary>
    /// The exception that is thrown when something is wrong 
    /// with the provided attribute structure.
    /// </summary>
	[Serializable]
	public class InvalidAttributeStructureException : Exception
	{
		/// <summary>
		/// Initialises a new instance of the 
		/// <see cref="InvalidAttributeStructureException" /> class.
		/// </summary>
		public InvalidAttributeStructureException()
		{
		}

		/// <summary>
		/// Initialises a new instance of the
		/// <see cref="InvalidAttributeStructureException" /> class
		/// with a specified error message.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		public InvalidAttributeStructureException(string message)
			: base(message)
		{
		}

		/// <summary>
		/// Initialises a new instance of the
		/// <see cref="InvalidAttributeStructureException" /> class
		/// with a specified error message and a reference to the inner exception 
		/// that is the cause of this exception.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		/// <param name="innerException">
		/// The exception that is the cause of the current exception. 
		/// If the <paramref name="innerException" /> parameter is not null, 
		/// the current exception is raised in a catch block that 
		/// handles the inner exception.
		/// </param>
		/// <remarks>
		/// An exception that is thrown as a direct result of a previous exception
		/// should include a reference to the previous exception in the InnerException
		/// property. The InnerException property returns the same value that
		/// is passed into the constructor, or a null reference (Nothing in Visual Basic)
		/// if the InnerException property does not supply the inner exception value to
		/// the constructor.
		/// </remarks> 
		public InvalidAttributeStructureException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		/// <summary>
		/// Initialises a new instance of the
		/// <see cref="InvalidAttributeStructureException" /> class 
		/// with serialized data.
		/// </summary>
		/// <param name="info">
		/// The <see cref="System.Runtime.Serialization.SerializationInfo" /> that 
		/// holds the serialized object data about the exception being thrown.
		/// </param>
		/// <param name="context">
		/// The <see cref="System.Runtime.Serialization.StreamingContext" /> that 
		/// contains contextual information about the source or destination.
		/// </param>
		/// <exception cref="System.ArgumentNullException">
		/// The <paramref name="info" /> parameter is null.
		/// </exception>
		/// <exception cref="System.Runtime.Serialization.SerializationException">
		/// The class name is nulll or System.Exception.HResult is zero (0).
		/// </exception>
		protected InvalidAttributeStructureException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
