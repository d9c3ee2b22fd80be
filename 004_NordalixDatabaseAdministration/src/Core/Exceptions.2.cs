using System;
using Nordalix.Database.Administration.Core.Utils;

namespace Nordalix.Database.Administration.Core
{
	#region Argument exceptions


	/// <summary>
	/// An argument exception.
	/// </summary>
	public class LdaArgumentException : Exception
	{
		/// <summary>
		/// Initializes a new instance of the LdaArgumentException class.
		/// </summary>
		public LdaArgumentException()
			: base("An invalid argument.")
		{
		}

		/// <summary>
		/// Initializes a new instance of the LdaArgumentException class
		/// with a specified error message.
		/// </summary>
		/// <param name="message">
		/// A message that describes the error.
		/// </param>
		public LdaArgumentException(string message) : base(message)
		{
		}

		/// <summary>
		/// Initializes a new instance of the LdaArgumentException class
		/// with a specified <see cref="Exception">Exception</see>.
		/// </summary>
		/// <param name="innerException">
		/// The exception that is the cause of the current exception. If the
		/// innerException parameter is not a null reference (Nothing in
		/// Visual Basic), the current exception is raised in a catch block
		/// that handles the inner exception.
		/// </param>
		public LdaArgumentException(Exception innerException)
			: base(innerException.Message, innerException)
		{
		}

		/// <summary>
		/// Initializes a new instance of the LdaArgumentException class
		/// with a specified error message and a reference to the inner
		/// exception that is the cause of this exception.
		/// </summary>
		/// <param name="message">The error message that explains the reason for the exception.</param>
		/// <param name="innerException">
		/// The exception that is the cause of the current exception. If the
		/// innerException parameter is not a null reference (Nothing in
		/// Visual Basic), the current exception is raised in a catch block
		/// that handles the inner exception.
		/// </param>
		public LdaArgumentException(string message, Exception innerException)
			: base (string.Format("{0}\n{1}", message, innerException.Message),
				innerException)
		{
		}
	}


	#region Derived exceptions


	/// <summary>
	/// An exception that's thrown when an argument value is out of range.
	/// </summary>
	public class ArgumentOutOfRangeException : LdaArgumentException
	{

		/// <summary>
		/// Initializes a new instance of the ArgumentOutOfRangeException class.
		/// </summary>
		/// <param name="argument">Name of the argument that is out of range.</param>
		public ArgumentOutOfRangeException(string argument)
			: base(string.Format("The value for argument '{0}'" +
				" is out of range.", argument))
		{
		}

		/// <summary>
		/// Initializes a new instance of the ArgumentOutOfRangeException class.
		/// </summary>
		/// <param name="argument">Name of the argument that is out of range.</param>
		/// <param name="value">Value of the argument.</param>
		public ArgumentOutOfRangeException(string argument, string value)
			: base(string.Format("The value '{1}' for argument '{0}'" +
				" is out of range.", argument, value))
		{
		}

		/// <summary>
		/// Initializes a new instance of the ArgumentOutOfRangeException class.
		/// </summary>
		/// <param name="argument">Name of the argument that is out of range.</param>
		/// <param name="value">Value of the argument.</param>
		public ArgumentOutOfRangeException(string argument, int value)
			: base(string.Format("The value '{1}' for argument '{0}'" +
				" is out of range.", argument, value.ToString()))
		{
		}
	}

	/// <summary>
	/// An exception that's thrown when a required argument is not specified.
	/// </summary>
	public class ArgumentRequiredException : LdaArgumentException
	{

		/// <summary>
		/// Initializes a new instance of the ArgumentRequiredException class.
		/// </summary>
		public ArgumentRequiredException()
			: base("A required argument is not specified.")
		{
		}

		/// <summary>
		/// Initializes a new instance of the ArgumentRequiredException class.
		/// </summary>
		/// <param name="name">Name of the argument that is not specified.</param>
		public ArgumentRequiredException(string name)
			: base(string.Format("The '{0}' argument must be specified.", name))
		{
		}
	}

	/// <summary>
	/// An exception that's thrown when an argument is not valid.
	/// </summary>
	public class InvalidArgumentException : LdaArgumentException
	{

		/// <summary>
		/// Initializes a new instance of the InvalidArgumentException class.
		/// </summary>
		/// <param name="message">A message that describes the error.</param>
		public InvalidArgumentException(string message)
			: base(message)
		{
		}
	}


	#endregion  // Derived exceptions


	#endregion  // Argument exceptions
}
