/*
 * Base dispatcher contract adding the shared configuration object to client dispatchers.
 */
using Nordalix.Satsuma.Client;

namespace Nordalix.Satsuma.Par
{
	public interface IParDispatcher : IClientDispatcher
	{
		ParConfig Config { get; }
	}
}
