/*
 * Access rights plus the base contract for schema items: access, names and attribute reads with
 * defaults.
 */
namespace Nordalix.Satsuma.Data
{
	/// <summary>
	/// Each value sums Read 1, Write 2, Add 4 and Delete 8, e.g. ReadAdd 5 = 1 + 4; Full equals
	/// ReadWriteAddDelete at 15.
	/// </summary>
	public enum Access
	{
		None = 0,
		Read = 1,
		Write = 2,
		ReadWrite = 3,
		Add = 4,
		ReadAdd = 5,
		WriteAdd = 6,
		ReadWriteAdd = 7,
		Delete = 8,
		ReadDelete = 9,
		WriteDelete = 10,
		ReadWriteDelete = 11,
		AddDelete = 12,
		ReadAddDelete = 13,
		WriteAddDelete = 14,
		ReadWriteAddDelete = 15,
		Full = 15
	}

	public interface IItem
	{
		Access Access { get; }
		string DisplayName { get; }
		string Name { get; }

		string GetAttribute(string name);
		string GetAttribute(string name, string defaultValue);
		int GetAttribute(string name, int defaultValue);
	}
}
