using System;
using System.Xml.Linq;
using Nordalix.Database.Administration.Core;
using Nordalix.Database.Administration.Full.Interfaces;

namespace Nordalix.Database.Administration.Full
{
	public class DatabaseSnapshotConnection : IDatabaseConnection
	{
		private bool _isOpen = false;

		/// <summary>
		/// Initializes a new instance of the DatabaseSnapshotConnection class based on
		/// data loaded from the provided snapshot.
		/// </summary>
		/// <param name="snapshot">The snapshot to load data from.</param>
		public DatabaseSnapshotConnection(DatabaseSnapshot snapshot)
		{
			if (snapshot == null)
			{
				throw new ArgumentRequiredException("snapshot");
			}

			this.Snapshot = snapshot;
		}

		/// <summary>
		/// Initializes a new instance of the DatabaseSnapshotConnection class based 
		/// on a snapshot located on the provided path.
		/// </summary>
		/// <param name="path">The path to the snapshot</param>
		public DatabaseSnapshotConnection(string path)
		{
			this.Snapshot = new DatabaseSnapshot(path);
		}

		/// <summary>
		/// Gets the snapshot associated with this connection.
		/// </summary>
		public DatabaseSnapshot Snapshot { get; private set; }

		#region IDatabaseConnection Members

		/// <summary>
		/// Gets the attribute structure.
		/// </summary>
		public XElement AttributeStructure
		{
			get { return this.Snapshot.AttributeStructure; }
		}

		/// <summary>
		/// Gets the database structure.
		/// </summary>
		public XElement DatabaseStructure
		{
			get { return this.Snapshot.DatabaseStructure; }
		}

		/// <summary>
		/// Gets the file structure.
		/// </summary>
		public XElement FileStructure
		{
			get { return this.Snapshot.FileStructure; }
		}

		/// <summary>
		/// Gets a value indicating whether this instance is open.
		/// </summary>
		public bool IsOpen
		{
			get { return this._isOpen; }
		}

		/// <summary>
		/// Gets the name of the database.
		/// </summary>
		public string Name
		{
			get { return this.Snapshot.DatabaseName; }
		}

		/// <summary>
		/// Gets the Owner element.
		/// </summary>
		public XElement OwnerElement
		{
			get { return this.Snapshot.OwnerElement; }
		}

		/// <summary>
		/// Gets the database server instance name.
		/// </summary>
		public string Server
		{
			get
			{
				return this.Snapshot.DatabaseServerName;
			}
		}

		/// <summary>
		/// Gets the template structure
		/// </summary>
		public XElement TemplateStructure
		{
			get { return this.Snapshot.TemplateStructure; }
		}

		/// <summary>
		/// Closes the this instance.
		/// </summary>
		public void Close()
		{
			this._isOpen = false;
		}

		/// <summary>
		/// Gets the file data.
		/// </summary>
		/// <param name="idfile">The id of the file.</param>
		/// <returns>The data for the file</returns>
		public byte[] GetFileData(int idfile)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Opens this instance using the provided <paramref name="username"/> and <paramref name="password"/>.
		/// </summary>
		/// <param name="username">The username to use when opening.</param>
		/// <param name="password">The password to use when opening.</param>
		public void Open(string username, string password)
		{
			// Nothing really to do here, just pretend that we're open...
			this._isOpen = true;
		}

		/// <summary>
		/// Opens this instance based on a session identifier.
		/// </summary>
		/// <param name="sessionId">The session identifier to use when opening.</param>
		public void OpenUsingSessionId(string sessionId)
		{
			// Nothing really to do here, so pretend we're open...
			this._isOpen = true;
		}

		/// <summary>
		/// Saves the specified <paramref name="batch"/>.
		/// </summary>
		/// <param name="batch">The modifications to save.</param>
		public void Save(Batch batch)
		{
			throw new NotSupportedException();
		}

		#endregion
	}
}
