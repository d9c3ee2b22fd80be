/*
 * Holds the users of a database, built from the 'user' elements of the database structure XML.
 * Each Add overload creates a User, appends it to Items and then fills it in. If any step throws,
 * the partly created user is deleted and the error is wrapped in AddItemException. Refresh rereads
 * the user elements, and through ProvideItemFromElement it updates existing users in place by id.
 * ToSimple converts the current users into the Simple model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using Nordalix.Database.Administration.Core;
using Nordalix.Database.Administration.Core.Utils;

namespace Nordalix.Database.Administration.Full
{
	public class UserCollection : AttributedItemCollection<User>
	{
		internal UserCollection(Database database)
			: base(database)
		{
			Items.AddRange(database.DatabaseStructure.Elements("user").Select(i => new User(database, this, i)));
		}

		internal User Add(Simple.User simpleUser)
		{
			if (simpleUser == null)
			{
				throw new ArgumentRequiredException("simpleUser");
			}

			// Only a user still in the New state can be added, because it is created here under
			// its existing Id.
			if (simpleUser.State != ItemState.New)
			{
				throw new ItemStateException("user", simpleUser.Id, simpleUser.State, ItemState.New);
			}

			if (Lookup(simpleUser.Id) != null)
			{
				throw new ItemAlreadyAddedException("user", simpleUser.Id);
			}

			// A blank username skips the duplicate-name check.
			if (!string.IsNullOrWhiteSpace(simpleUser.Username) && Lookup(simpleUser.Username) != null)
			{
				throw new ItemAlreadyExistsException("user", simpleUser.Username);
			}

			User user = null;
			try
			{
				user = new User(Database, this, simpleUser.Id);
				// The user is already in Items when Merge runs, so if Merge fails, cleanup relies
				// on user.Delete() in the catch block.
				Items.Add(user);
				user.Merge(simpleUser);
				_log.Info("Added user.");
			}
			catch (Exception exception)
			{
				if (user != null)
					user.Delete();

				throw new AddItemException("user", exception);
			}

			return user;
		}

		internal User Add()
		{
			User user = null;
			try
			{
				user = new User(Database, this);
				Items.Add(user);
				_log.Info("Added user.");
			}
			catch (Exception exception)
			{
				if (user != null)
					user.Delete();

				throw new AddItemException("user", exception);
			}

			return user;
		}

		public User Add(string username)
		{
			User user = null;
			try
			{
				user = new User(Database, this);
				Items.Add(user);
				// Unlike the Simple.User overload, this one makes no duplicate-username check
				// before it assigns the name.
				user.Username = username;
				_log.InfoFormat("Added user. [username={0}]", username);
			}
			catch (Exception exception)
			{
				if (user != null)
					user.Delete();

				throw new AddItemException("user", username, exception);
			}

			return user;
		}

		public override User Lookup(string key)
		{
			// The match ignores case, and SingleOrDefault throws InvalidOperationException if two
			// users share a username.
			return Items.SingleOrDefault(u => string.Compare(u.Username, key, true) == 0);
		}

		protected override User ProvideItemFromElement(XElement element)
		{
			// A missing iduser attribute reads as 0. An existing user is refreshed rather than
			// replaced, so references to it stay valid.
			var item = Lookup(element.GetAttributeValueInt("iduser", 0));
			if (item != null)
			{
				item.Refresh(element);
			}
			else
			{
				item = new User(Database, this, element);
			}

			return item;
		}

		public override void Refresh()
		{
			Refresh(Database.DatabaseStructure.Elements("user"));
		}

		internal Simple.SimpleItemCollection<Simple.User> ToSimple()
		{
			var users = new Simple.SimpleItemCollection<Simple.User>();
			// ToArray takes a snapshot of the users before converting them.
			foreach (var user in ToArray())
			{
				users.Add(user.ToSimple() as Simple.User);
			}

			return users;
		}
	}
}
