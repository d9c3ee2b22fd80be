using System.Collections.Generic;
using System.Xml.Linq;
using Nordalix.Database.Administration.Core;

namespace Nordalix.Database.Administration.Full.Interfaces
{
	/// <summary>
	/// An item that puts its changes into a batch.
	/// </summary>
	public interface IBatchItem
	{
		ItemState State { get; }
		void CollectBatchItems(Batch batch);
		void CollectBatchXml(List<XElement> batch);
	}

	/// <summary>
	/// A collection that puts the changes of its items into a batch.
	/// </summary>
	public interface IBatchItemCollection
	{
		void CollectBatchItems(Batch batch);
		void Refresh();
	}

	/// <summary>
	/// An item of the Full model that gives a detached (Simple) copy of itself.
	/// </summary>
	public interface ISimpleConverter
	{
		SimpleItem ToSimple();
	}

	/// <summary>
	/// A member whose removal is sent apart from the other deletions.
	/// </summary>
	public interface IDeletedMemberBatchItem
	{
		XElement DeletedMemberBatchXml { get; }
	}

	/// <summary>
	/// An attribute whose value is kept in a system file.
	/// </summary>
	public interface IAttributeFile
	{
		SystemFile File { get; }
	}

	/// <summary>
	/// Marks a batch.
	/// </summary>
	public interface ISimpleBatch
	{
	}

	/// <summary>
	/// Where a database takes its structure documents and files from, and where it saves.
	/// </summary>
	public interface IDatabaseConnection
	{
		string Name { get; }
		string Server { get; }
		bool IsOpen { get; }
		XElement AttributeStructure { get; }
		XElement DatabaseStructure { get; }
		XElement FileStructure { get; }
		XElement OwnerElement { get; }
		XElement TemplateStructure { get; }
		void Open(string username, string password);
		void OpenUsingSessionId(string sessionId);
		void Close();
		void Save(Batch batch);
		byte[] GetFileData(int idfile);
	}
}
