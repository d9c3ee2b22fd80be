namespace Nordalix.Database.Administration.Core
{
	/// <summary>
	/// A group of users and subgroups, as the validators and policies see it.
	/// </summary>
	public interface IGroup
	{
		int Id { get; }
		string Name { get; }
		int[] Subgroups { get; }
		int[] Users { get; }
		int[] DeletedSubgroups { get; }
		int[] DeletedUsers { get; }
	}

	/// <summary>
	/// A user, as the validators and groups see it.
	/// </summary>
	public interface IUser
	{
		int Id { get; }
		string Username { get; }
	}

	/// <summary>
	/// A policy: the groups it gives access to.
	/// </summary>
	public interface IPolicy
	{
		int Id { get; }
		string Name { get; }
		int[] Members { get; }
		int[] DeletedMembers { get; }
		AccessType GetAccess(IGroup group);
	}

	/// <summary>
	/// A localized string of a category (option list).
	/// </summary>
	public interface ILocaleString
	{
		int Id { get; }
		string Key { get; }
		int CategoryId { get; }
		string GetString(string language);
		bool ContainsString(Language[] languages, string value);
		bool ContainsString(string[] languages, string value);
	}

	/// <summary>
	/// An item with an id and a change state.
	/// </summary>
	public interface IItem
	{
		int Id { get; }
		ItemState State { get; }
	}

	/// <summary>
	/// Marks the Full and Simple synchronization filters.
	/// </summary>
	public interface ISynchronizationFilter
	{
	}
}
