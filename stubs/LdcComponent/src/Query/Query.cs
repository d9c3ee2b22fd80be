// Stands in for the data component's query objects (ProgIds LDCQuery.Query and LDCQuery.Queries): they keep the query
// XML they are given, by Text or by Load, and hand it back as Text.
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Nordalix.LdcComponent;

namespace Nordalix.LdcComponent.QueryObjects
{
    [ComVisible(true)]
    [ProgId("LDCQuery.Query")]
    public class Query : ComponentObject
    {
        public string Text { get; set; }

        /// <summary>Takes a query's XML; refuses text that is not XML.</summary>
        public void Load(string xml)
        {
            Text = XElement.Parse(xml).ToString(SaveOptions.DisableFormatting);
        }
    }

    [ComVisible(true)]
    [ProgId("LDCQuery.Queries")]
    public class Queries : Query
    {
    }
}
