/*
 * Declares a template kind that adds nothing to Template; all of its data and parsing come from
 * the base constructor.
 */
using System.Runtime.Serialization;
using System.Xml.Linq;
using Nordalix.Database.Administration.Core.Utils;

namespace Nordalix.Database.Administration.Core.Templates
{
    [DataContract(IsReference = true)]
    public class StringTemplate : Template
    {
        internal StringTemplate(TemplateCollection collection, XElement element)
            : base(collection, element)
        {
        }
    }
}
