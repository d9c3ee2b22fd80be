using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Nordalix.Database.Administration.Core;
using Nordalix.Database.Administration.Core.Templates;

namespace Nordalix.Database.Administration.Simple
{
    /// <summary>
    /// Represents a <c>Group</c> in the target database.
    /// </summary>
	[DataContract(IsReference = true)]
    public class Group : AttributedItem, IGroup
	{	
		[DataMember]
		internal List<int> _deletedSubgroups = new List<int>();

		[DataMember]
		internal List<int> _deletedUsers = new List<int>();

		[DataMember]
		internal List<int> _subgroups = new List<int>();

		[DataMember]
		internal List<int> _users = new List<int>();

		internal Group(int id, Dictionary<string, Core.Attribute> attributes, Template template, List<int> subgroups, List<int> users) : base(attributes, template)
		{
            this.Id = id;
            this.State = (id < 0) ? Core.ItemState.New : Core.ItemState.Loaded;
		    if(subgroups != null)
                this._subgroups = subgroups;
		    if(users != null)
                this._users = users;
		}

        /// <summary>
        /// Gets the id(s) of the subgroup(s) that have been deleted.
        /// </summary>
        /// <remarks>
        /// Required by serialization.
        /// </remarks>
        public int[] DeletedSubgroups
        {
            get { return this._deletedSubgroups.ToArray(); }
        }

        /// <summary>
        /// Gets the id(s) of the users(s) that have been deleted.
        /// </summary>
        /// <remarks>
        /// Required by serialization.
        /// </remarks>
        public int[] DeletedUsers
        {
            get { return this._deletedUsers.ToArray(); }
        }

		/// <summary>
        /// Get or set the description.
        /// </summary>
        /// <returns>The description.</returns>
		public string Description
        {
            get { return this.GetAttribute("description"); }
            set { this.SetAttribute("description", value); }
		}

        /// <summary>
        /// Gets the LocaleString Displayname.
        /// </summary>
        public LocaleString DisplayName
        {
            get { return this.GetAttribute("localname", null) as LocaleString; }
		}

        /// <summary>
        /// Gets or sets a value indicating whether the group is active.
        /// </summary>
        public bool IsActive
        {
            get { return this.GetAttribute("active", 0) != 0; }
            set { this.SetAttribute("active", (value == true) ? 1 : 0); }
		}

        /// <summary>
        /// Get or set the name.
        /// </summary>
        /// <returns>The name.</returns>
		public string Name
        {
            get { return this.GetAttribute("name"); }
            set { this.SetAttribute("name", value); }
        }

        /// <summary>
        /// Gets the id(s) of the subgroup(s).
        /// </summary>
        /// <remarks>
        /// Required by serialization.
        /// </remarks>
        public int[] Subgroups
        {
            get { return this._subgroups.ToArray(); }
        }

        /// <summary>
        /// Gets the id(s) of the user(s).
        /// </summary>
        /// <remarks>
        /// Required by serialization.
        /// </remarks>
        public int[] Users
        {
            get { return this._users.ToArray(); }
        }

        /// <summary>
        /// Gets the Windows user account associated with the group.
        /// </summary>
        /// <example>
        /// DOMAIN\user
        /// </example>
        /// <value>The Windows user account.</value>
        public WindowsGroup WindowsAccount
        {
            get
            {
                string sid = GetAttribute("sid");
                string account = GetAttribute("windowsaccount");

                return (!String.IsNullOrWhiteSpace(sid)) ? new WindowsGroup(sid) { Account = account } : null;
            }
            set
            {
                if (value == null)
                    SetAttribute("sid", String.Empty);
                else if (!value.Equals(GetAttribute("sid")))
                    SetAttribute("sid", value.Sid);
            }
        }

		/// <summary>
        /// Adds the specified <c>Group</c> to the group.
		/// </summary>
        /// <param name="group">The <c>Group</c> to add.</param>
        public IGroup AddMember(IGroup group)
        {
            if (group == null)
                throw new ArgumentException("A valid group must be specified.");

            if (this._deletedSubgroups.Contains(group.Id))
            {
                this._subgroups.Add(group.Id);
                this._deletedSubgroups.Remove(group.Id);
                this.State = ItemState.Modified;
            }
            else if (!this._subgroups.Contains(group.Id))
            {
                this._subgroups.Add(group.Id);
                this.State = ItemState.Modified;
            }

            return group;
		}

        /// <summary>
        /// Adds the specified <c>User</c> to the group.
        /// </summary>
        /// <param name="user">The <c>User</c> to add.</param>
        public IUser AddMember(IUser user)
        {
            if (user == null)
                throw new ArgumentException("A valid user must be specified.");

            if (this._deletedUsers.Contains(user.Id))
            {
                this._users.Add(user.Id);
                this._deletedUsers.Remove(user.Id);
                this.State = ItemState.Modified;
            }
            else if (!this._users.Contains(user.Id))
            {
                this._users.Add(user.Id);
                this.State = ItemState.Modified;
            }

            return user;
        }

        internal override bool IsAttributeWriteable(string name)
        {
            if (!base.IsAttributeWriteable(name))
                return false;
            
            if (this.IsSystem)
            {
                switch (name.ToLower())
                {
                    case "name":
                    case "active":
                        return false;
                }       
            }

            return true;
        }

		/// <summary>
        /// Indicates if a <c>Group</c> is a member of the group.
		/// </summary>
        /// <param name="group">The <c>Group</c>.</param>
        /// <returns>True if the <c>Group</c> is a member of the group, false otherwise.</returns>
        public bool IsMember(IGroup group)
        {
            return (group != null) ? this._subgroups.Contains(group.Id) : false;
		}

        /// <summary>
        /// Indicates if a <c>User</c> is a member of the group.
        /// </summary>
        /// <param name="user">The <c>User</c>.</param>
        /// <returns>True if the <c>User</c> is a member of the group, false otherwise.</returns>
        public bool IsMember(IUser user)
        {
            return (user != null) ? this._users.Contains(user.Id) : false;
		}

		/// <summary>
        /// Removes the specified <c>Group</c> from the group.
		/// </summary>
		/// <param name="group">The <c>Group</c> to remove.</param>
        public void RemoveMember(IGroup group)
        {
                if (group != null)
                {
                    if (this._subgroups.Contains(group.Id))
                        this._subgroups.Remove(group.Id);

                if (!this._deletedSubgroups.Contains(group.Id))
                    {
                        this._deletedSubgroups.Add(group.Id);
                        this.State = ItemState.Modified;
                    }
                }
		}

        /// <summary>
        /// Removes the specified <c>User</c> from the group.
        /// </summary>
        /// <param name="user">The <c>User</c> to remove.</param>
        public void RemoveMember(IUser user)
        {
            if (user != null)
            {
                if (user.Id == 1 && this.Id == 1)
                    throw new RemoveAdminUserFromGroupException();

                if (this._users.Contains(user.Id))
                    this._users.Remove(user.Id);

                if (!this._deletedUsers.Contains(user.Id))
                {
                    this._deletedUsers.Add(user.Id);
                    this.State = ItemState.Modified;
                }
            }
		}
	}
}
