using System;

namespace Nordalix.Database.Administration.Core
{
	/// <summary>
	/// Represents an exception that occurs where there are a problems working with a database snapshot.
	/// </summary>
	public class DatabaseSnapshotExceptions : Exception
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DatabaseSnapshotExceptions"/> class.
		/// </summary>
		/// <param name="message">The message describing the exception.</param>
		public DatabaseSnapshotExceptions(string message)
			: base(message)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DatabaseSnapshotExceptions"/> class.
		/// </summary>
		/// <param name="innerException">An exception that caused this exception.</param>
		public DatabaseSnapshotExceptions(Exception innerException)
			: base(innerException.Message, innerException)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DatabaseSnapshotExceptions"/> class.
		/// </summary>
		/// <param name="message">The message describing the exception.</param>
		/// <param name="innerException">An exception that caused this exception.</param>
		public DatabaseSnapshotExceptions(string message, Exception innerException)
			: base(string.Format("{0}\n{1}", message, innerException.Message), innerException)
		{
		}
	}

	/// <summary>
	/// Represents an exception that occurs when trying to open a database snapshot that does not contain a specific file.
	/// </summary>
	public class DatabaseSnapshotFileDoesNotExistException : DatabaseSnapshotExceptions
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DatabaseSnapshotFileDoesNotExistException"/> class.
		/// </summary>
		/// <param name="file">A full path to the file that does not exist in the database snapshot.</param>
		public DatabaseSnapshotFileDoesNotExistException(string file)
			: base(string.Format("The snapshot does not contain the required file '{0}'.", file))
		{
		}
	}
}
