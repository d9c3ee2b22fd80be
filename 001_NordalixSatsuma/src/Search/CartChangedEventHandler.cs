/*
 * Standard sender-and-args callback raised after the cart has changed.
 */
namespace Nordalix.Satsuma.Search
{
	public delegate void CartChangedEventHandler(object sender, CartChangedEventArgs e);
}
