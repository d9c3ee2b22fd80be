/*
 * Checks that a username is present, does not end in a space and is not already used by another
 * user in Users, throwing a separate exception for each failure.
 */
using System;
using System.Linq;

namespace Nordalix.Database.Administration.Core
{
	public class UserValidationBase : ValidationBase
	{
		#region Properties
		protected IUser[] Users { get; set; }
		#endregion

		public void Validate(IUser user)
		{
			ValidateUsername(user);
		}

		public void ValidateUsername(IUser user)
		{
			if (user == null)
			{
				throw new ArgumentRequiredException("user");
			}

			IUser[] users = null; 
			
			if (Users != null)
			{
				// The user being checked is left out by id so it does not clash with its own
				// stored name; when Users is null, no duplicate check runs.
				users = Users.Where(u => u.Id != user.Id).ToArray();
			}

			ValidateUsername(users, user.Username);
		}

		public void ValidateUsername(string username)
		{
			// This overload checks against every user in Users without leaving any out.
			ValidateUsername(Users, username);
		}

		protected void ValidateUsername(IUser[] users, string username)
		{
			if (String.IsNullOrEmpty(username))
			{
				throw new UsernameIsNullException();
			}

			if (username.Last() == ' ')
			{
				throw new Exception("Cannot end with blank space");
			}

			if (users != null)
			{
				if (AnyStringsEquals(users.Select(u => u.Username).ToArray(), username))
				{
					throw new UsernameAlreadyExistsException(username);
				}
			}
		}

	}
}
