/*
 * Standard sender-and-args callback raised while a record is being added to the cart.
 */
namespace Nordalix.Satsuma.Search
{
	public delegate void AddingRecordToCartEventHandler(object sender, AddingRecordToCartEventArgs e);
}
