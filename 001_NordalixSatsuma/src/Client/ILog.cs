/*
 * Supplies a client's data and debug file dumpers and its log4net configuration element.
 */
using System.Xml;

using Nordalix.Satsuma.Utility;

namespace Nordalix.Satsuma.Client
{
	public interface ILog
	{
		IFileDumper DataDumper { get; }
		IFileDumper DebugDumper { get; }
		XmlElement Log4NetConfiguration { get; }
	}
}
