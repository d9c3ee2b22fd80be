// Stands in for the structure templates the data component's server holds: read once from data/templates.xml
// (embedded) and handed to every database that has no <templates> of its own.
using System;
using System.Xml.Linq;

namespace Nordalix.LdcComponent
{
    public static class ServerTemplates
    {
        private static readonly Lazy<XElement> Root = new Lazy<XElement>(() => LdcServer.LoadData("templates.xml"));

        public static XElement Value
        {
            get { return Root.Value; }
        }
    }
}
