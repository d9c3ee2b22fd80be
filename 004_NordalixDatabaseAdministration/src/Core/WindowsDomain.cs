/*
 * Describes a Windows domain by its name plus flags for default, local host, and whether users or
 * groups can be searched. Equality ignores case and accepts either another domain or a plain
 * string.
 */
using System;
using System.Runtime.Serialization;
using Nordalix.Database.Administration.Core;
namespace Nordalix.Database.Administration.Core {
  [DataContract(IsReference=true)]
  public class WindowsDomain {
    internal WindowsDomain(string name) {
      // A null, empty or whitespace name throws before anything is stored.
      if (string.IsNullOrWhiteSpace(name)) {
        throw new ArgumentRequiredException("name");
      }
      // The name is stored upper-cased, so "corp" becomes "CORP".
      this.Name = name.ToUpper();
    }
    [DataMember]
    public bool IsDefault { get; internal set; }
    [DataMember]
    public bool IsGroupSearchable { get; internal set; }
    [DataMember]
    public bool IsLocalHost { get; internal set; }
    [DataMember]
    public bool IsUserSearchable { get; internal set; }
    [DataMember]
    public string Name { get; internal set; }
    public override bool Equals(object obj) {
      if (object.ReferenceEquals(obj, null)) {
        return false;
      }
      if (object.ReferenceEquals(obj, this)) {
        return true;
      }
      // A plain string also counts as equal, so a domain named CORP equals "corp".
      if (obj is string) {
        return this.Name.ToLower() == obj.ToString().ToLower();
      } else {
        return obj is WindowsDomain && this.Name.ToLower() == ((WindowsDomain)obj).Name.ToLower();
      }
    }
    public override int GetHashCode() {
      // Hashing the lower-cased name keeps it consistent with Equals, so "Corp" and "CORP" hash
      // alike.
      return this.Name.ToLower().GetHashCode();
    }
  }
}
