namespace Nordalix.Database.Administration.Core
{
	/// <summary>
	/// Access a policy gives a group, stored as an int: read 1, write 2, add 4, delete 8 added together.
	/// </summary>
	public enum AccessType
	{
		None = 0,
		ReadWriteAddDelete = 15
	}
}
