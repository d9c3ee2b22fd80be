/*
 * Holds one name and value pair, read from the name and value attributes of an XML element and
 * serialized as a data contract. A null element throws ArgumentRequiredException.
 */
using System.Xml.Linq;
using System.Runtime.Serialization;
using Nordalix.Database.Administration.Core.Utils;
using Nordalix.Database.Administration.Core;
namespace Nordalix.Database.Administration.Core.Templates {
  /// <summary>
  /// IsReference=true makes the data contract serializer keep object identity, so a shared instance
  /// is written once and referenced.
  /// </summary>
  [DataContract(IsReference=true)]
  public class TemplateProperty {
    public TemplateProperty(XElement element) {
      if (element == null) {
        throw new ArgumentRequiredException("element");
      }
      this.Name = element.GetAttributeValueString("name");
      this.Value = element.GetAttributeValueString("value");
    }
    [DataMember]
    public string Name { get; internal set; }
    [DataMember]
    public string Value { get; internal set; }
  }
}
