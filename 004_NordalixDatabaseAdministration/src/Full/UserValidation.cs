/*
 * Validates a full user's username against the other users reached through its Users collection,
 * leaving the user itself out by id.
 */
using System.Linq;

namespace Nordalix.Database.Administration.Full
{
	public class UserValidation : Core.UserValidationBase
	{
		#region Properties
		protected User User { get; set; }
		#endregion

		public UserValidation(User user)
		{
			if (user == null)
			{
				throw new Core.ArgumentRequiredException("user");
			}

			this.User = user;

		    var users = user.Users.ToArray();

            Users = users.Where(u => u.Id != user.Id).ToArray();
		}

        public void Validate()
        {
            Validate(User);
        }

	}
}
