/*
 * Concrete SecurityException types, each building a fixed English message from its arguments. They
 * are raised when the Administrators group's policy access or the Administrator user's membership
 * would change, or when a user or security object name is empty or already taken.
 */
namespace Nordalix.Database.Administration.Core {
  /// <summary>
  /// policyName is inserted into the message, for example "Access for the Administrators group
  /// cannot be modified for policy 'Main'."
  /// </summary>
  public class ModifyAdministratorGroupAccessException : SecurityException {
    public ModifyAdministratorGroupAccessException(string policyName)
        : base(string.Format("Access for the Administrators group cannot be modified for policy '{0}'.", policyName)) {
    }
  }
  public class RemoveAdminUserFromGroupException : SecurityException {
    public RemoveAdminUserFromGroupException()
        : base("The 'Administrator' user member cannot be removed from the 'Administrators' group.") {
    }
  }
  public class RemoveAdministratorGroupAccessException : SecurityException {
    public RemoveAdministratorGroupAccessException(string policyName)
        : base(string.Format("Access for the Administrators group cannot be removed from policy '{0}'.", policyName)) {
    }
  }
  /// <summary>
  /// objecttype supplies the noun and the second argument supplies the name, whatever kind of
  /// object it is. GroupValidationBase passes ("group", "Sales"), giving "A group with the name
  /// 'Sales' already exists."
  /// </summary>
  public class SecurityObjectNameAlreadyExistsException : SecurityException {
    public SecurityObjectNameAlreadyExistsException(string objecttype, string username)
        : base(string.Format("A {0} with the name '{1}' already exists.", objecttype, username)) {
    }
  }
  /// <summary>
  /// Called with "group", this gives "The group name cannot be empty."
  /// </summary>
  public class SecurityObjectNameIsNullException : SecurityException {
    public SecurityObjectNameIsNullException(string objecttype)
        : base(string.Format("The {0} name cannot be empty.", objecttype)) {
    }
  }
  public class UsernameAlreadyExistsException : SecurityException {
    public UsernameAlreadyExistsException(string username)
        : base(string.Format("A user with the username '{0}' already exists.", username)) {
    }
  }
  public class UsernameIsNullException : SecurityException {
    public UsernameIsNullException() : base("The username cannot be empty.") {
    }
  }
}
