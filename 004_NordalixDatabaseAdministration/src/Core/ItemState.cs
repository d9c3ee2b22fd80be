namespace Nordalix.Database.Administration.Core
{
	/// <summary>
	/// The change state of an item. The names of a loaded, unchanged item (Undefined, Loaded, Unmodified,
	/// Unchanged, None) are one value, and so are New and Inserted, since the Full and Simple models mark
	/// items under either name and compare under the other.
	/// </summary>
	public enum ItemState
	{
		Undefined = 0,
		New,
		Modified,
		Deleted,
		Compiled,
		Invalid,
		Unknown,
		Loaded = Undefined,
		Unmodified = Undefined,
		Unchanged = Undefined,
		None = Undefined,
		Inserted = New
	}
}
