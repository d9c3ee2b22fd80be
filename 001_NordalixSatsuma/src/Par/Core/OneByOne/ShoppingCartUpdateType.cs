/*
 * Whether a shopping cart update added or removed an item.
 */
namespace Nordalix.Satsuma.Par.Core.OneByOne
{
	internal enum ShoppingCartUpdateType
	{
		Added,
		Removed
	}
}
