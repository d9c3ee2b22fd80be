using System.Xml;

namespace Nordalix.Satsuma.Utility
{
	/// <summary>
	/// This interface describes a FileDumper that is used to dump fils from applications in the xSatsuma-standard.
	/// </summary>
	public interface IFileDumper
	{
		string Folder { get;set; }
		bool IsEnabled { get;set; }
		void Dump(XmlDocument document, string filename, bool uniqueFilename);
		void Dump(string content, string filename, bool uniqueFilename);
	}
}
