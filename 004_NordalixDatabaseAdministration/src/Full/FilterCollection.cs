/*
 * Collection of Filter files, one file type named by a fixed id. Add creates an empty new filter,
 * while CreateItem wraps an element read from the database.
 */
namespace Nordalix.Database.Administration.Full
{
	public class FilterCollection : FileCollection<Filter>
	{
		internal FilterCollection(Database database) : base(database) { }

		protected override int FileTypeId
		{
			get
			{
				return 111;
			}
		}

		public Filter Add()
		{
			var filter = new Filter(this.Database, this);
			this.Items.Add(filter);
			_log.Info("Added filter.");
			return filter;
		}

		protected override Filter CreateItem(System.Xml.Linq.XElement element)
		{
			return new Filter(this.Database, this, element);
		}
	}
}
