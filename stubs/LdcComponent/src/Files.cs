// Stands in for the data component's file store: file records of a database with their content as base64 text.
using System;
using System.Linq;
using System.Xml.Linq;

namespace Nordalix.LdcComponent
{
    public static class Files
    {
        public static readonly XNamespace DataTypes = "urn:schemas-microsoft-com:datatypes";

        /// <summary>The content of a file, or null when the database has no such file.</summary>
        public static byte[] Content(string databaseName, int idfile)
        {
            return LdcServer.Run(root =>
            {
                XElement file = LdcServer.FindDatabase(root, databaseName).Element("files").Elements("file")
                    .FirstOrDefault(f => (int)f.Attribute("idfile") == idfile);
                return file == null ? null : Convert.FromBase64String(file.Value);
            });
        }

        /// <summary>The file records without their content.</summary>
        public static XElement List(string databaseName)
        {
            return LdcServer.Run(root => new XElement("files", LdcServer.FindDatabase(root, databaseName).Element("files").Elements("file")
                .Select(f => new XElement("file", f.Attributes().Where(a => !a.IsNamespaceDeclaration && a.Name.Namespace != DataTypes)))));
        }
    }
}
