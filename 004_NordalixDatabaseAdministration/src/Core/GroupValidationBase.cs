/*
 * Checks that a group name is not empty and is not already used by a group in Groups, using the
 * inherited AnyStringsEquals. When Groups is null, the duplicate check is skipped.
 */
using System.Linq;
using Nordalix.Database.Administration.Core;
namespace Nordalix.Database.Administration.Core {
  public class GroupValidationBase : ValidationBase {
    protected IGroup[] Groups { get; set; }
    public void Validate(IGroup group) {
      this.ValidateName(group);
    }
    public void ValidateName(IGroup group) {
      if (group == null) {
        throw new ArgumentRequiredException("group");
      }
      var groupArray = (IGroup[])null;
      if (this.Groups != null) {
        // The group's own entry is dropped by Id, so re-validating an existing group does not flag
        // its own name as a duplicate. ValidateName(string) does not do this and compares against
        // every group.
        groupArray = this.Groups.Where(g => g.Id != group.Id).ToArray();
      }
      this.ValidateName(groupArray, group.Name);
    }
    public void ValidateName(string name) {
      this.ValidateName(this.Groups, name);
    }
    protected void ValidateName(IGroup[] groups, string name) {
      if (string.IsNullOrEmpty(name)) {
        throw new SecurityObjectNameIsNullException("group");
      }
      if (groups != null) {
        if (this.AnyStringsEquals(groups.Select(g => g.Name).ToArray(), name)) {
          throw new SecurityObjectNameAlreadyExistsException("group", name);
        }
      }
    }
  }
}
