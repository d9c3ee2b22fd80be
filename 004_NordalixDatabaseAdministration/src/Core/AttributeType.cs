namespace Nordalix.Database.Administration.Core
{
	/// <summary>
	/// The kind of an attribute beyond its value source; a multi-category attribute is not writable.
	/// </summary>
	public enum AttributeType
	{
		None = 0,
		MultiCategory
	}
}
