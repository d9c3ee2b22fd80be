using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Nordalix.Database.Administration.Core;
using Nordalix.Database.Administration.Core.Utils;
using Nordalix.Database.Administration.Full.Interfaces;

namespace Nordalix.Database.Administration.Full
{
	public class Group : AttributedItem, IGroup, ISimpleConverter
	{

		#region Fields

		private readonly List<GroupMember> _deletedSubgroups = new List<GroupMember>();
		private readonly List<GroupMember> _deletedUsers = new List<GroupMember>();
		private List<GroupMember> _subgroups;
		private List<GroupMember> _users;
		private WindowsGroup _windowsAccount;

		#endregion // Fields


		#region Constructors

		/// <summary>
		/// Create a new group.
		/// </summary>
		/// <param name="database"></param>
		/// <param name="groups"></param>
		internal Group(Database database, GroupCollection groups) : this(database, groups, IdProvider.GetNextId())
		{
		}

		internal Group(Database database, GroupCollection groups, int idnew) : base(database, groups)
		{
			if (groups == null)
			{
				throw new System.ArgumentException("groups must be specifed.");
			}

			Groups = groups;
			Id = idnew;
			State = ItemState.New;
		}

		/// <summary>
		/// Create a group from xml.
		/// </summary>
		/// <param name="database"></param>
		/// <param name="groups"></param>
		/// <param name="element"></param>
		internal Group(Database database, GroupCollection groups, XElement element) : base(database, groups)
		{
			if (groups == null)
			{
				throw new System.ArgumentException("groups must be specifed.");
			}

			if (element == null)
			{
				throw new System.ArgumentException("element must be specifed.");
			}

			OwnerElement = element;
			Groups = groups;
			Id = element.GetAttributeValueInt("idgroup", 0);
			State = ItemState.Undefined;
		}

		#endregion // Constructors


		#region Properties

		/// <summary>
		/// List of deleted subgroup Ids.
		/// </summary>
		public int[] DeletedSubgroups
		{
			get
			{
				return _deletedSubgroups.Select(m => m.Id).ToArray();
			}
		}

		/// <summary>
		/// List of deleted user Ids.
		/// </summary>
		public int[] DeletedUsers
		{
			get
			{
				return _deletedUsers.Select(m => m.Id).ToArray();
			}
		}

		/// <summary>
		/// Description attribute for group.
		/// </summary>
		public string Description
		{
			get
			{
				return GetAttribute("description");
			}

			set
			{
				SetAttribute("description", value);
			}
		}

		/// <summary>
		/// Display name attribute for group.
		/// </summary>
		public LocaleString DisplayName
		{
			get
			{
				return GetAttribute("localname", null) as LocaleString;
			}
		}

		/// <summary>
		/// Collection that groups belongs to.
		/// </summary>
		public GroupCollection Groups
		{
			get;
			private set;
		}

		/// <summary>
		/// If the group is active.
		/// </summary>
		public bool IsActive
		{
			get
			{
				return GetAttribute("active", 0) != 0;
			}

			set
			{
				SetAttribute("active", value ? 1 : 0);
			}
		}

		/// <summary>
		/// Name attribute for group.
		/// </summary>
		public string Name
		{
			get
			{
				return GetAttribute("name");
			}

			set
			{
				SetAttribute("name", value);
			}
		}

		/// <summary>
		/// Subgroup list.
		/// </summary>
		private List<GroupMember> SubgroupList
		{
			get
			{
				if (_subgroups == null)
				{
					LoadMembers();
				}

				return _subgroups;
			}
		}

		/// <summary>
		/// Subgroup Ids.
		/// </summary>
		public int[] Subgroups
		{
			get
			{
				return
					SubgroupList
					.Where(m => m.Subgroup.State != ItemState.Deleted)
					.Select(m => m.Id)
					.ToArray();
			}
		}

		/// <summary>
		/// User list.
		/// </summary>
		private List<GroupMember> UserList
		{
			get
			{
				if (_users == null)
				{
					LoadMembers();
				}

				return _users;
			}
		}

		/// <summary>
		/// User Ids.
		/// </summary>
		public int[] Users
		{
			get
			{
				return
					UserList
					.Where(m => m.User.State != ItemState.Deleted)
					.Select(m => m.Id)
					.ToArray();
			}
		}

		/// <summary>
		/// Windows group account.
		/// </summary>
		public WindowsGroup WindowsAccount
		{
			get
			{
				var sSid = GetAttribute("sid");
				if (!string.IsNullOrWhiteSpace(sSid))
				{
					if (_windowsAccount == null || !_windowsAccount.Sid.Equals(sSid))
					{
						_windowsAccount = new WindowsGroup(sSid)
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
					SetAttribute("sid", string.Empty);
				}
			}
		}

		/// <summary>
		/// Get the xml.
		/// </summary>
		public override XElement Xml
		{
			get
			{
				var xml = base.Xml;

				foreach (var m in SubgroupList)
				{
					xml.Add(m.Xml);
				}

				foreach (var m in UserList)
				{
					xml.Add(m.Xml);
				}

				return xml;
			}
		}

		#endregion // Properties


		#region Public methods

		/// <summary>
		/// Add a member group.
		/// </summary>
		/// <param name="group"></param>
		public void AddMember(Group group)
		{
			if (group == null)
			{
				throw new System.ArgumentException("A valid group must be specified.");
			}

			var member = _deletedSubgroups.FirstOrDefault(m => m.Id == group.Id);
			if (member != null)
			{
				member.State = ItemState.Undefined;
				SubgroupList.Add(member);
				_deletedSubgroups.Remove(member);
			}
			else
			{
				if (!SubgroupList.Any(m => m.Id == group.Id))
				{
					member = new GroupMember(this, group, ItemState.New);
					SubgroupList.Add(member);
				}
			}
		}

		/// <summary>
		/// Add a member user.
		/// </summary>
		/// <param name="user"></param>
		public void AddMember(User user)
		{
			if (user == null)
			{
				throw new System.ArgumentException("A valid user must be specified.");
			}

			var member = _deletedUsers.FirstOrDefault(m => m.Id == user.Id);
			if (member != null)
			{
				member.State = ItemState.Undefined;
				UserList.Add(member);
				_deletedUsers.Remove(member);
			}
			else
			{
				if (!UserList.Any(m => m.Id == user.Id))
				{
					member = new GroupMember(this, user, ItemState.New);
					UserList.Add(member);
				}
			}
		}

		/// <summary>
		/// Add a sub group.
		/// </summary>
		/// <param name="group"></param>
		public void AddSubgroup(object group)
		{
			AddMember(Database.Groups.Lookup(group));
		}

		/// <summary>
		/// Add a user.
		/// </summary>
		/// <param name="user"></param>
		public void AddUser(object user)
		{
			AddMember(Database.Users.Lookup(user));
		}

		/// <summary>
		/// Collect items to the batch.
		/// </summary>
		/// <param name="batch"></param>
		public override void CollectBatchItems(Batch batch)
		{
			base.CollectBatchItems(batch);

			if (State != ItemState.Deleted)
			{
				if (_subgroups != null)
				{
					foreach (var m in _subgroups)
					{
						m.CollectBatchItems(batch);
					}
				}

				foreach (var m in _deletedSubgroups)
				{
					m.CollectBatchItems(batch);
				}

				if (_users != null)
				{
					foreach (var m in _users)
					{
						m.CollectBatchItems(batch);
					}
				}

				foreach (var m in _deletedUsers)
				{
					m.CollectBatchItems(batch);
				}
			}
		}

		/// <summary>
		/// Get subgroups.
		/// </summary>
		/// <returns></returns>
		public Group[] GetSubGroups()
		{
			return SubgroupList
				.Where(m => m.Subgroup.State != ItemState.Deleted)
				.Select(m => m.Subgroup)
				.ToArray();
		}

		/// <summary>
		/// Get users.
		/// </summary>
		/// <returns></returns>
		public User[] GetUsers()
		{
			return UserList
				.Where(m => m.User.State != ItemState.Deleted)
				.Select(m => m.User)
				.ToArray();
		}

		/// <summary>
		/// Return whether an attribute value is writeable.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		internal override bool IsAttributeWriteable(string name)
		{
			if (!base.IsAttributeWriteable(name))
			{
				return false;
			}

			if (IsSystem)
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
		/// Return whether the specified group is a subgroup of this group.
		/// </summary>
		/// <param name="group"></param>
		/// <returns></returns>
		public bool IsMember(IGroup group)
		{
			return group != null && Subgroups.Contains(group.Id);
		}

		/// <summary>
		/// Return whether the specified user is a member of this group.
		/// </summary>
		/// <param name="user"></param>
		/// <returns></returns>
		public bool IsMember(IUser user)
		{
			return user != null && Users.Contains(user.Id);
		}

		/// <summary>
		/// Return whether the group is a subgroup.
		/// </summary>
		/// <param name="group"></param>
		/// <returns></returns>
		public bool IsSubgroupMember(object group)
		{
			return IsMember(Database.Groups.Lookup(group));
		}

		/// <summary>
		/// Return whether the user is a user.
		/// </summary>
		/// <param name="user"></param>
		/// <returns></returns>
		public bool IsUserMember(object user)
		{
			return IsMember(Database.Users.Lookup(user));
		}

		/// <summary>
		/// Load the members.
		/// </summary>
		private void LoadMembers()
		{
			if (_subgroups == null)
			{
				_subgroups = new List<GroupMember>();
				if (OwnerElement != null)
				{
					foreach (var element in OwnerElement.Elements("group"))
					{
						var group = Database.Groups.Lookup(element.GetAttributeValueInt("idsubgroup", 0));
						if (group != null)
						{
							_subgroups.Add(new GroupMember(this, group, ItemState.Undefined));
						}
					}
				}
			}

			if (_users == null)
			{
				_users = new List<GroupMember>();
				if (OwnerElement != null)
				{
					foreach (var element in OwnerElement.Elements("user"))
					{
						var group = Database.Users.Lookup(element.GetAttributeValueInt("iduser", 0));
						if (group != null)
						{
							_users.Add(new GroupMember(this, group, ItemState.Undefined));
						}
					}
				}
			}
		}

		/// <summary>
		/// Merge with the source.
		/// </summary>
		internal override void Merge(Simple.AttributedItem source)
		{
			MergeGroup(source);
			MergeMembers(source);
		}

		/// <summary>
		/// Merge.
		/// </summary>
		/// <param name="source"></param>
		internal void MergeGroup(Simple.AttributedItem source)
		{
			var group = source as IGroup;
			if (group == null)
			{
				return;
			}

			base.Merge(source);
		}

		/// <summary>
		/// Merge members.
		/// </summary>
		/// <param name="source"></param>
		internal void MergeMembers(Simple.AttributedItem source)
		{
			var group = source as IGroup;
			if (group == null)
			{
				return;
			}

			// Add new subgroups.
			foreach (var subgroupId in group.Subgroups)
			{
				if (!IsSubgroupMember(subgroupId))
				{
					AddSubgroup(subgroupId);
				}
			}

			// Add new users.
			foreach (var userId in group.Users)
			{
				if (!IsUserMember(userId))
				{
					AddUser(userId);
				}
			}

			// Remove deleted subgroups.
			foreach (var subgroupId in group.DeletedSubgroups)
			{
				if (IsSubgroupMember(subgroupId))
				{
					RemoveSubgroup(subgroupId);
				}
			}

			// Remove deleted users.
			foreach (var userId in group.DeletedUsers)
			{
				if (IsUserMember(userId))
				{
					RemoveUser(userId);
				}
			}
		}

		/// <summary>
		/// Refresh all from an element.
		/// </summary>
		/// <param name="attributeOwner"></param>
		internal override void Refresh(XElement attributeOwner)
		{
			_users = null;
			_subgroups = null;
			_deletedSubgroups.Clear();
			_deletedUsers.Clear();

			base.Refresh(attributeOwner);

			State = ItemState.Undefined;
		}

		/// <summary>
		/// Remove a member group.
		/// </summary>
		/// <param name="group"></param>
		public void RemoveMember(Group group)
		{
			if (group != null)
			{
				var member = SubgroupList.FirstOrDefault(m => m.Id == group.Id);
				if (member != null)
				{
					SubgroupList.Remove(member);
					if (member.State != ItemState.New)
					{
						member.State = ItemState.Deleted;
						_deletedSubgroups.Add(member);
					}
				}
			}
		}

		/// <summary>
		/// Remove a member user.
		/// </summary>
		/// <param name="user"></param>
		public void RemoveMember(User user)
		{
			if (user != null)
			{
				if (user.Id == 1 && this.Id == 1)
				{
					throw new RemoveAdminUserFromGroupException();
				}

				var member = UserList.FirstOrDefault(m => m.Id == user.Id);
				if (member != null)
				{
					UserList.Remove(member);
					if (member.State != ItemState.New)
					{
						member.State = ItemState.Deleted;
						_deletedUsers.Add(member);
					}
				}
			}
		}

		/// <summary>
		/// Remove member subgroup.
		/// </summary>
		/// <param name="group"></param>
		public void RemoveSubgroup(object group)
		{
			RemoveMember(Database.Groups.Lookup(group));
		}

		/// <summary>
		/// Remove a member user.
		/// </summary>
		/// <param name="user"></param>
		public void RemoveUser(object user)
		{
			RemoveMember(Database.Users.Lookup(user));
		}

		/// <summary>
		/// Convert to a simple item.
		/// </summary>
		/// <returns></returns>
		public SimpleItem ToSimple()
		{
			return new Simple.Group(
				Id,
				ToSimpleAttributes(),
				this.Template,
				Subgroups.ToList(),
				Users.ToList());
		}

		/// <summary>
		/// Validate.
		/// </summary>
		public override void Validate()
		{
			base.Validate();
			var validator = new GroupValidation(this);
			validator.Validate();
		}

		/// <summary>
		/// Validate attribute.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		/// <param name="changing"></param>
		internal override void ValidateAttribute(string name, object value, bool changing)
		{
			base.ValidateAttribute(name, value, changing);
			switch (name.ToLower())
			{
				case "name":
					var validator = new GroupValidation(this);
					validator.ValidateName(value != null ? value.ToString() : string.Empty);
					break;
			}
		}

		#endregion // Public methods
	}
}
