/*
 * Defines what a client application exposes to the rest of the program, along with a way to set
 * the cursor. This covers its names, type and language, and its configuration, data structure,
 * dispatcher, log, settings and theme.
 */
using Nordalix.Satsuma.Client;
using Nordalix.Satsuma.Data;
using Nordalix.Satsuma.Utility;
using System.Windows.Input;
using System.Runtime.Remoting.Messaging;

namespace Nordalix.Satsuma.Client
{
	public interface IClient
	{
		ClientApplicationType ClientApplicationType { get; }
		string ClientApplicationName { get; }
		string ClientName { get; }
		Config Config { get; }
		DatabaseStructure DataStructure { get; }
		IClientDispatcher Dispatcher { get; }
        string Language { get; }
		ILog Log { get; }
		ISettings Settings { get; }
		string SourceApplicationName { get; }
		SatsumaTheme Theme { get; }


        bool SetCursor(Cursor cursor);
    }

	public enum ClientApplicationType
	{
		None = 0,
		Easy = 1,
		Go = 2,
		Pro = 3
	}
}

namespace Nordalix.Satsuma
{
	public enum SatsumaTheme
	{
		None = 0,
		Blue = 1,
		Silver = 2,
		Britney = 3
	}
}
