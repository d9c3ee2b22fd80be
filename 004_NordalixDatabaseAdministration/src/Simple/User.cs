/*
 * Models a database user whose properties read and write named attributes through the base
 * GetAttribute and SetAttribute. A negative id marks a user not yet stored. WindowsAccount maps a
 * Windows identity onto the "sid" and "windowsaccount" attributes. IsAttributeWriteable adds
 * restrictions for system users on top of the base rules.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Nordalix.Database.Administration.Core;
using core = Nordalix.Database.Administration.Core;

namespace Nordalix.Database.Administration.Simple
{
    [DataContract(IsReference = true)]
    public class User : AttributedItem, core.IUser
    {
        internal User(int id,
                      Dictionary<string, core.Attribute> attributes,
                      core.Templates.Template template)
            : base(attributes, template)
        {
            this.Id = id;
            // For example, id -1 gives New and id 5 gives Undefined.
            this.State = (id < 0 ? ItemState.New : ItemState.Undefined);
        }

        #region Properties

        public string Fullname
        {
            get
            {
                return GetAttribute("fullname");
            }

            set
            {
                this.SetAttribute("fullname", value);
            }
        }

        public bool IsActive
        {
            get
            {
                return GetAttribute("active", true);
            }

            set
            {
                this.SetAttribute("active", value);
            }
        }

        public string Password
        {
            get
            {
                return GetAttribute("password");
            }

            set
            {
                this.SetAttribute("password", value);
            }
        }

        public string Username
        {
            get
            {
                return GetAttribute("username");
            }

            set
            {
                this.SetAttribute("username", value);
            }
        }

        public WindowsUser WindowsAccount
        {
            get
            {
                // A Windows account exists only while "sid" is non-blank. Otherwise the getter
                // returns null even if "windowsaccount" holds text.
                var sid = this.GetAttribute("sid");

                if (!string.IsNullOrWhiteSpace(sid))
                {
                    return new WindowsUser(sid)
                    {
                        Account = this.GetAttribute("windowsaccount")
                    };
                }

                return null;
            }

            set
            {
                // Null blanks "sid" rather than removing it and leaves "windowsaccount" as it is.
                if (value == null)
                {
                    this.SetAttribute("sid", string.Empty);
                }
                else if (!value.Equals(this.GetAttribute("sid")))
                {
                    // Only the sid is written here. The setter does not store the account name
                    // carried by value.
                    this.SetAttribute("sid", value.Sid);
                }
                else if (!string.IsNullOrWhiteSpace(value.Sid) && string.IsNullOrWhiteSpace(value.AccountName))
                {
                    // NOTE:
                    // If the attribute sid is the same as the previouse value but
                    // the account (value.AccountName) is null or empty
                    // we need to mark the sid attribute (value) as dirty because
                    // we need to save the empty account name string. 
                    this.Attribute("sid").IsDirty = true;
                }
            }
        }

        #endregion

        #region Overriden Token members

        internal override bool IsAttributeWriteable(string name)
        {
            // Base restrictions are checked first, so a base veto always wins.
            if (!base.IsAttributeWriteable(name))
            {
                return false;
            }

            if (this.IsSystem)
            {
                // Names are lowercased, so "FullName" and "USERNAME" are also blocked.
                switch (name.ToLower())
                {
                    case "active":
                        // For system users, only the one with id 1 has "active" locked. Other
                        // system users can still be activated or deactivated.
                        if (this.Id == 1) return false;
                        break;

                    case "fullname":
                    case "type":
                    case "username":
                        return false;
                }
            }

            // Every attribute that is not named above stays writeable, system user or not.
            return true;
        }

        #endregion
    }
}
