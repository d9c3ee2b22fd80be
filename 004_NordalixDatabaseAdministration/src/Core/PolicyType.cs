namespace Nordalix.Database.Administration.Core
{
	/// <summary>
	/// The value of a policy's "type" option: what kind of items the policy applies to (None: any).
	/// </summary>
	public enum PolicyType
	{
		None = 0,
		System = 1,
		File = 2,
		All = 3
	}
}
