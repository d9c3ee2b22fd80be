/*
 * Actions available for a new record in one-by-one handling.
 */
namespace Nordalix.Satsuma.Par
{
	public enum OneByOneNewAction
	{
		None,
		Query,
		Search,
		Create
	}
}
