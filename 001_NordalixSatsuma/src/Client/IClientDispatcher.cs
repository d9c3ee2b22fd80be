/*
 * Links a dispatcher to its client and Validator, with a settable Validated flag.
 */
namespace Nordalix.Satsuma.Client
{
	public interface IClientDispatcher
	{
		IClient Client { get; }
		bool Validated { get; set; }
		Validator Validator { get; }
	}
}
