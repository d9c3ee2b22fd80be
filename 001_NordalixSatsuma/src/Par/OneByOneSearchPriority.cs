/*
 * Which company field a one-by-one search favours, or all.
 */
namespace Nordalix.Satsuma.Par
{
	public enum OneByOneSearchPriority
	{
		All,
		CompanyNumber,
		Phone,
		CompanyName
	}
}
