// Stands in for the data component's expression parser (ProgId LDCQueryGenerator.ExpressionParser). No query language
// is rebuilt: it checks the table against the structure it is given and keeps the expression in the result's XML
// (as its text and in its "text" attribute, which 004 reads a stored query back from).
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Nordalix.LdcComponent;

namespace Nordalix.LdcComponent.QueryObjects
{
    [ComVisible(true)]
    [ProgId("LDCQueryGenerator.ExpressionParser")]
    public class ExpressionParser : ComponentObject
    {
        /// <summary>&lt;expression table&gt;text&lt;/expression&gt; for an expression on a table of the structure.</summary>
        public ParseResult Parse(string structureXml, string table, string expression)
        {
            return Result("expression", structureXml, table, expression);
        }

        /// <summary>As <see cref="Parse"/>, for the query of an option list: &lt;optionquery table&gt;text&lt;/optionquery&gt;.</summary>
        public ParseResult ParseOptionQuery(string structureXml, string table, string expression)
        {
            return Result("optionquery", structureXml, table, expression);
        }

        private static ParseResult Result(string kind, string structureXml, string table, string expression)
        {
            bool known = XElement.Parse(structureXml).DescendantsAndSelf("table")
                .Any(t => string.Equals((string)t.Attribute("name"), table, StringComparison.OrdinalIgnoreCase));
            if (!known)
            {
                throw LdcServer.Error(string.Format("Invalid table name '{0}'.", table));
            }

            return new ParseResult { XML = new XElement(kind, new XAttribute("table", table), new XAttribute("text", expression), expression).ToString() };
        }
    }

    /// <summary>What the parser hands back: its XML.</summary>
    [ComVisible(true)]
    public class ParseResult
    {
        public string XML { get; set; }
    }
}
