using System.IO;
using System.Xml.Linq;
using Nordalix.Database.Administration.Core;

namespace Nordalix.Database.Administration.Full
{
	/// <summary>
	/// A saved copy of a database's structure documents, read from a folder holding one file per document,
	/// each the data component's answer as it came: attributestructure.xml (the attribute structure),
	/// database.xml (the database structure), files.xml (the file list), templates.xml (the templates) and
	/// owner.xml (the server's description, a root whose &lt;database&gt; child names the database and its
	/// datasource).
	/// </summary>
	public class DatabaseSnapshot
	{
		/// <summary>
		/// Reads the snapshot in the folder <paramref name="path"/>.
		/// </summary>
		public DatabaseSnapshot(string path)
		{
			if (string.IsNullOrEmpty(path))
			{
				throw new ArgumentRequiredException("path");
			}

			this.AttributeStructure = Load(path, "attributestructure.xml");
			this.DatabaseStructure = Load(path, "database.xml");
			this.FileStructure = Load(path, "files.xml");
			this.TemplateStructure = Load(path, "templates.xml");
			this.OwnerElement = Load(path, "owner.xml").Element("database");
			this.DatabaseName = (string)this.OwnerElement.Attribute("name")
				?? Path.GetFileName(Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar));
			this.DatabaseServerName = (string)this.OwnerElement.Attribute("datasource");
		}

		public string DatabaseName { get; private set; }

		public string DatabaseServerName { get; private set; }

		public XElement AttributeStructure { get; private set; }

		public XElement DatabaseStructure { get; private set; }

		public XElement FileStructure { get; private set; }

		public XElement OwnerElement { get; private set; }

		public XElement TemplateStructure { get; private set; }

		private static XElement Load(string path, string name)
		{
			var file = Path.Combine(path, name);
			if (!System.IO.File.Exists(file))
			{
				throw new DatabaseSnapshotFileDoesNotExistException(file);
			}

			return XElement.Load(file);
		}
	}
}
