/*
 * Describes a client's database: its names, open state and structure, and calls to open and close
 * it.
 */
using Nordalix.Satsuma.Client;
using Nordalix.Satsuma.Data;

namespace Nordalix.Satsuma.Data
{
	public interface IDatabase
	{
		IClient Client { get; }
		DatabaseStructure DataStructure { get; }

		string DisplayName { get; }
		bool IsOpen { get; }
		string Name { get; }

		void Close();
		void Open();
	}
}
