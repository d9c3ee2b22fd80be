/*
 * A stored view file whose properties read and write attributes through the File base class. Views
 * holds the owning collection and must be non-null in both constructors.
 */
using System;
using System.Xml.Linq;
namespace Nordalix.Database.Administration.Full {
  public class View : File {
    private User _lastAccessedBy;
    /// <summary>
    /// The base constructor runs before this null check, so File has already received views when
    /// the exception is thrown.
    /// </summary>
    internal View(Database database, ViewCollection views) : base(database, views) {
      if (views == null) {
        throw new ArgumentException("views must be specifed.");
      }
      this.Views = views;
    }
    internal View(Database database, ViewCollection views, XElement element)
        : base(database, views, element) {
      // As in the other constructor, the check follows the base call, which here has already been
      // given the XML element.
      if (views == null) {
        throw new ArgumentException("views must be specifed.");
      }
      this.Views = views;
    }
    protected override bool CacheData {
      get { return false; }
    }
    public int? Cost {
      get {
        int cost = 0;
        // Returns null when the attribute does not parse as an integer. For example, "12" gives 12
        // and "abc" gives null.
        return int.TryParse(this.GetAttribute("cost"), out cost) ? cost : default(int?);
      }
    }
    public User CreatedBy {
      // The "as User" cast yields null whenever the attribute value is not a User.
      get { return this.GetAttribute("iduser", default(User)) as User; }
    }
    public string Description {
      get { return this.GetAttribute("description"); }
      set { this.SetAttribute("description", value); }
    }
    protected override int FileTypeId {
      get { return 112; }
    }
    public string Folder {
      get { return this.GetAttribute("folder"); }
      set { this.SetAttribute("folder", value); }
    }
    public DateTime? LastAccessed {
      get { return this.GetAttributeDate("lastaccesstime"); }
    }
    public User LastAccessedBy {
      get {
        // The cached user is reused only while its Id matches the lastaccessuser attribute (read
        // with default 0). Otherwise Database.Users is queried again, so a changed attribute is
        // picked up on the next read.
        if (this._lastAccessedBy == null || this._lastAccessedBy.Id != this.GetAttribute("lastaccessuser", 0)) {
          this._lastAccessedBy = this.Database.Users.Lookup(this.GetAttribute("lastaccessuser", 0));
        }
        return this._lastAccessedBy;
      }
    }
    public string Name {
      get { return this.GetAttribute("name"); }
      set { this.SetAttribute("name", value); }
    }
    public Policy Policy {
      // Reading yields null whenever the attribute value is not a Policy; the setter stores the
      // Policy under "idpolicy".
      get { return this.GetAttribute("idpolicy", default(Policy)) as Policy; }
      set { this.SetAttribute("idpolicy", value); }
    }
    public DateTime? Timestamp {
      get { return this.GetAttributeDate("timestamp"); }
    }
    public ViewCollection Views { get; private set; }
  }
}
