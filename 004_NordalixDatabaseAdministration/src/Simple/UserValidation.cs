using Nordalix.Database.Administration.Core;

namespace Nordalix.Database.Administration.Simple
{
	/// <summary>
	/// For backward compatibility reasons, the type must be named
	/// Nordalix.Database.Administration.Simple.UserValidation
	/// </summary>
	public class UserValidation : UserValidationBase
	{
		/// <summary>
		/// Creates a new instance of the UserValidation class.
		/// </summary>
		public UserValidation(IUser[] users)
		{
			this.Users = users;
		}
	}
}
