/*
 * Models one system user whose values live in named attributes inherited from AttributedItem, such
 * as username, password, fullname, active and the Windows sid. A user is created either as new
 * with a fresh id or from an existing XML element. It is checked through UserValidation, merged
 * from a Simple.User snapshot in Merge, and converted back to a Simple.User by ToSimple. The
 * Windows account object is cached in a field and rebuilt from the sid attribute whenever that
 * attribute no longer matches it.
 */
using System;
using System.Xml.Linq;
using System.Linq;
using Nordalix.Database.Administration.Core;
using Nordalix.Database.Administration.Core.Meta;
using Nordalix.Database.Administration.Core.Utils;
using Nordalix.Database.Administration.Full.Interfaces;

namespace Nordalix.Database.Administration.Full
{
    /// <summary>
    /// Represents a user of the system.
    /// </summary>
    public class User : AttributedItem, IUser, ISimpleConverter
	{
        /// <summary>
        /// Cache for the WindowsAccount getter; the sid attribute, not this field, decides what the
        /// getter returns.
        /// </summary>
        private WindowsUser _windowsAccount;

        /// <summary>
        /// New users take the next id from IdProvider and start in the New state.
        /// </summary>
        internal User(Database database, UserCollection users)
            : this(database, users, IdProvider.GetNextId())
        {
        }

        internal User(Database database, UserCollection users, int idnew)
            : base(database, users)
        {
            if (users == null)
            {
                throw new ArgumentException("users must be specified.");
            }

            this.Users = users;
            this.Id = idnew;
            this.State = ItemState.New;
        }

        /// <summary>
        /// Loads an existing user: the id comes from the iduser attribute (0 when it is missing)
        /// and the state starts as Undefined.
        /// </summary>
        internal User(Database database, UserCollection users, XElement element) : base(database, users)
        {
            if (users == null)
            {
                throw new ArgumentException("users must be specified.");
            }

            if (element == null)
            {
                throw new ArgumentException("element must be specified.");
            }

            this.OwnerElement = element;
            this.Users = users;
            this.Id = element.GetAttributeValueInt("iduser", 0);
            this.State = ItemState.Undefined;
        }

        /// <summary>
        /// Gets or sets the full name of the user.
        /// </summary>
        /// <value>The full name.</value>
        public string Fullname
		{
			get
			{
				return GetAttribute("fullname");
			}
            set
            {
                SetAttribute("fullname", value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the user is active.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if active; otherwise, <c>false</c>.
        /// </value>
        public bool IsActive
        {
            get
            {
                // true is passed as the fallback value, so a user with no active attribute reads
                // as active.
                return GetAttribute("active", true);
            }
            set
            {
                SetAttribute("active", value);
            }
        }

        /// <summary>
        /// Gets an array of <see cref="Group"/>s of which the user is a member.
        /// </summary>
        /// <value>The groups.</value>
        public Group[] MemberOfGroups
        {
            get
            {
                // Scans every group in the database and keeps those whose IsMember accepts this
                // user; a new array is built on each read.
                return this.Database.Groups.ToArray().Where(g => g.IsMember(this)).ToArray();
            }
        }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>The password.</value>
        public string Password
        {
            get
            {
                return GetAttribute("password");
            }
            set
            {
                SetAttribute("password", value);
            }
        }

        /// <summary>
        /// Gets or sets the username.
        /// </summary>
        /// <value>The username.</value>
        public string Username
        {
            get
            {
                return GetAttribute("username");
            }
            set
            {
                SetAttribute("username", value);
            }
        }

        /// <summary>
        /// Gets the users.
        /// </summary>
        /// <value>The users.</value>
        public UserCollection Users { get; private set; }

        /// <summary>
        /// Gets the active directory account.
        /// </summary>
        /// <value>The account.</value>
        public WindowsUser WindowsAccount
        {
            get 
            {
                // A blank or missing sid means there is no Windows account, so the getter returns
                // null.
                var windowsUserSid = GetAttribute("sid");
                if (!string.IsNullOrWhiteSpace(windowsUserSid))
                {
                    // The cached account is rebuilt only when none is cached or its Sid no longer
                    // matches the attribute, so repeated reads return the same object.
                    if (_windowsAccount == null || !_windowsAccount.Sid.Equals(windowsUserSid))
                    {
                        _windowsAccount = new WindowsUser(windowsUserSid)
                                         	{
                                         		Account = GetAttribute("windowsaccount")
                                         	};
                    }

                    return _windowsAccount;
                }
               
                return null;
            }
            set
            {
                _windowsAccount = value;
                if (_windowsAccount != null)
                {
                    if (!value.Equals(GetAttribute("sid")))
                    {
                        SetAttribute("sid", _windowsAccount.Sid);
                    }
                }
                else
                {
                    // Clearing the account writes an empty sid, which makes the getter return null
                    // afterwards.
                    SetAttribute("sid", string.Empty);
                }
            }
        }

        /// <summary>
        /// The base rules are applied first. For system users, fullname, username and type are
        /// read-only, and active is read-only only for the user with Id 1; names are compared
        /// case-insensitively through ToLower.
        /// </summary>
        internal override bool IsAttributeWriteable(string name)
        {
            var isWriteable = base.IsAttributeWriteable(name);
            if (!isWriteable)
            {
                return false;
            }

            if (IsSystem)
            {
                switch (name.ToLower())
                {
                    case "active":
                        if (this.Id == 1)
                        {
                            return false;
                        }
                        break;
                    case "fullname":
                    case "username":
                    case "type":
                    	return false;
                }
            }

            return true;
        }

        internal override void Merge(Simple.AttributedItem source)
        {
            // Sources other than Simple.User are ignored without error.
            var user = source as Simple.User;
            if (user == null)
            {
                return;
            }

            // The base attribute merge runs only when the source has a known state; an Undefined
            // source still reaches the sid check below.
            if (user.State != Core.ItemState.Undefined)
            {
                base.Merge(source);
            }

            switch (user.State)
            {
                case Core.ItemState.Deleted:
                case Core.ItemState.New:
                    break;
                default:
                    // For sources that are neither New nor Deleted, a clean sid attribute is
                    // marked dirty when the incoming Windows account has a Sid but a blank account
                    // name, so the sid counts as changed.
                    var sid = this.Attribute("sid");
                    if (!sid.IsDirty)
                    {
                        var windowsAccount = user.WindowsAccount;
                        if (windowsAccount != null && !string.IsNullOrWhiteSpace(windowsAccount.Sid) && string.IsNullOrWhiteSpace(windowsAccount.AccountName))
                        {
                            sid.IsDirty = true;
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Converts this instance to a simple item.
        /// </summary>
        /// <returns>The simple item.</returns>
        public SimpleItem ToSimple()
        {
            // Carries the id, the current attribute values and the template into a Simple.User
            // snapshot.
            return new Simple.User(Id, ToSimpleAttributes(), Template);
        }

        /// <summary>
        /// Validates this instance.
        /// </summary>
        public override void Validate()
        {
            // Base checks run before the user-specific UserValidation checks.
            base.Validate();

            var validation = new UserValidation(this);
            validation.Validate();
        }

        internal override void ValidateAttribute(string name, object value, bool changing)
        {
            base.ValidateAttribute(name, value, changing);

            // Only username changes get the extra check; a null value is validated as an empty
            // string.
            switch (name.ToLower())
            {
                case "username":
                    var validation = new UserValidation(this);
                    validation.ValidateUsername(value != null ? value.ToString() : string.Empty);

                    break;
            }
        }
    }
}
