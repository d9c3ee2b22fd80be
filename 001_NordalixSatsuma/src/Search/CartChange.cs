/*
 * Direction of a cart change: item added or removed.
 */
namespace Nordalix.Satsuma.Search
{
	public enum CartChange
	{
		Added,
		Removed
	}
}
