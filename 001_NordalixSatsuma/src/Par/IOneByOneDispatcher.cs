using Nordalix.Satsuma.Search;

namespace Nordalix.Satsuma.Par
{
	/// <summary>
	/// The dispatcher the CRM host hands to <see cref="Connection.OneByOneSearch"/>: the search
	/// dispatcher's CRM access and the plug-in configuration.
	/// </summary>
	public interface IOneByOneDispatcher : ISearchDispatcher, IParDispatcher
	{
	}
}
