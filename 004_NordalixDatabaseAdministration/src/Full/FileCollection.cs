/*
 * Keeps the files of one file type from the database's file structure. The constructor fills the
 * list with every "file" element whose filetype matches, and Refresh passes the same matching
 * elements back through the base collection.
 */
namespace Nordalix.Database.Administration.Full
{
	#region Usings

	using System.Linq;
	using System.Xml.Linq;
	using Nordalix.Database.Administration.Core;
	using Nordalix.Database.Administration.Core.Utils;

	#endregion

	public abstract class FileCollection<T> : AttributedItemCollection<T> where T : File
	{
		protected FileCollection(Database database)
			: base(database)
		{
			foreach (XElement xelem in Database.FileStructure.Elements("file").Where(
				i => i.GetAttributeValueInt("filetype", 0) == FileTypeId))
			{
				var item = this.CreateItem(xelem);
				// CreateItem may return null, and such elements are skipped.
				if (item != null)
				{
					this.Items.Add(item);
				}
			}
		}

		protected abstract int FileTypeId
		{
			get;
		}

		protected abstract T CreateItem(XElement element);

		protected override T ProvideItemFromElement(XElement element)
		{
			T item;

			item = null;
			int filetype = element.GetAttributeValueInt("filetype");

			// Elements of any other file type yield null.
			if (this.FileTypeId == filetype)
			{
				// An existing item with the same idfile is refreshed in place rather than
				// replaced, so references to it stay valid.
				item = this.Lookup(element.GetAttributeValueInt("idfile", 0));
				if (item != null)
				{
					item.Refresh(element);
				}
				else
				{
					item = CreateItem(element);
				}
			}

			return item;
		}

		public override void Refresh()
		{
			Refresh(this.Database.FileStructure.Elements("file").Where(
				i => i.GetAttributeValueInt("filetype") == this.FileTypeId));
		}
	}
}
