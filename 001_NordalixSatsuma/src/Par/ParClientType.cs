/*
 * Kinds of client a dispatcher can act as, defaulting to Unknown.
 */
namespace Nordalix.Satsuma.Par
{
	public enum ParClientType
	{
		Unknown,
		Import,
		OneByOne,
		Export,
		Unsubscribe
	}
}
