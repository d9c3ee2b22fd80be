// Stands in for the structure templates the data component's server holds: read once from data/templates.xml
// (embedded) and handed to every database that has no <templates> of its own.
using System;
using System.IO;
using System.Xml.Linq;

namespace Nordalix.LdcComponent
{
    public static class ServerTemplates
    {
        private static readonly Lazy<XElement> Root = new Lazy<XElement>(() =>
        {
            using (Stream stream = typeof(ServerTemplates).Assembly.GetManifestResourceStream("Nordalix.LdcComponent.templates.xml"))
            {
                return XElement.Load(stream);
            }
        });

        public static XElement Value
        {
            get { return Root.Value; }
        }
    }
}
