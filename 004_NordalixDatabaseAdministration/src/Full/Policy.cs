using System;
using System.Collections.Generic;
using System.Linq;

using Nordalix.Database.Administration.Core;
using Nordalix.Database.Administration.Core.Templates;
using Nordalix.Database.Administration.Core.Utils;
using Nordalix.Database.Administration.Full.Interfaces;

using Simple = Nordalix.Database.Administration.Simple;

namespace Nordalix.Database.Administration.Full
{
	/// <summary>
	/// Provides a policy.
	/// </summary>
	public class Policy : AttributedItem, IPolicy, ISimpleConverter
	{
		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="Policy"/> class.
		/// </summary>
		/// <param name="database">The database that this policy belongs to. You cannot specify value <c>null</c>.</param>
		/// <param name="policies">The collection this policy belongs to. You cannot specify value <c>null</c></param>
		internal Policy(Database database, PolicyCollection policies)
			: this(database, policies, IdProvider.GetNextId())
		{
		}

		#endregion

		#region Fields

		private Dictionary<int, PolicyMember> _deletedMembers = new Dictionary<int, PolicyMember>();

		private Dictionary<int, PolicyMember> _members = new Dictionary<int, PolicyMember>();

		#endregion

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="Policy"/> class.
		/// </summary>
		/// <param name="database">The database that this policy belongs to. You cannot specify value <c>null</c>.</param>
		/// <param name="policies">The collection this policy belongs to. You cannot specify value <c>null</c></param>
		/// <param name="idnew">The ID of this new item.</param>
		internal Policy(Database database, PolicyCollection policies, int idnew)
			: base(database, policies)
		{
			if (policies == null)
			{
				throw new ArgumentException("policies must be specified.");
			}

			Policies = policies;
			Id = idnew;
			State = ItemState.New;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Policy"/> class.
		/// </summary>
		/// <param name="database">The database that this policy belongs to. You cannot specify value <c>null</c>.</param>
		/// <param name="policies">The collection this policy belongs to. You cannot specify <c>null</c></param>
		/// <param name="element">The XML element that describes the field. You cannot specify value <c>null</c>.</param>
		internal Policy(Database database, PolicyCollection policies, System.Xml.Linq.XElement element)
			: base(database, policies)
		{
			if (policies == null)
			{
				throw new ArgumentException("policies must be specified.");
			}

			if (element == null)
			{
				throw new ArgumentException("element must be specified.");
			}

			OwnerElement = element;

			Policies = policies;
			Id = element.GetAttributeValueInt("idpolicy", 0);
			InitializeMembers();
			State = ItemState.Undefined;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the objects that this policy is applied to.
		/// </summary>
		public AttributedItem[] AppliedTo
		{
			get
			{
				var items = new List<AttributedItem>();

				var type = this.Type;
				if (type == PolicyType.None
					|| type == PolicyType.System)
				{
					items.AddRange(this.Database.Tables.ToArray().Where(t => t.Policy.Equals(this)));
					this.Database.Tables.ToArray().ToList().ForEach(t =>
							items.AddRange(t.Fields.ToArray().Where(f => f.Policy.Equals(this))));
				}

				if (type == PolicyType.None
					|| type == PolicyType.System)
				{
					var tables = this.Database.Tables.ToArray();
					var explicitTables = tables.Where(t => t.GetAttribute("idpolicy", 0) == this.Id).ToList();
					explicitTables.ForEach(t => items.Add(t));

					var fields = this.Database.Tables.Fields.ToArray();
					var explicitFields = fields.Where(f => f.GetAttribute("idpolicy", 0) == this.Id).ToList();
					explicitFields.ForEach(f => items.Add(f));
				}

				if (type == PolicyType.None
					|| type == PolicyType.File)
				{
					var documentTemplates = this.Database.DocumentTemplates.ToArray();
					var explicitDocumentTemplates = documentTemplates.Where(t => t.GetAttribute("idpolicy", 0) == this.Id).ToList();
					explicitDocumentTemplates.ForEach(t => items.Add(t));

					var reports = this.Database.Reports.ToArray();
					var explicitReports = reports.Where(r => r.GetAttribute("idpolicy", 0) == this.Id).ToList();
					explicitReports.ForEach(r => items.Add(r));

					var filters = this.Database.Filters.ToArray();
					var explicitFilters = filters.Where(f => f.GetAttribute("idpolicy", 0) == this.Id).ToList();
					explicitFilters.ForEach(f => items.Add(f));

					var views = this.Database.Views.ToArray();
					var explicitViews = views.Where(v => v.GetAttribute("idpolicy", 0) == this.Id).ToList();
					explicitViews.ForEach(v => items.Add(v));
				}

				return items.Distinct().ToArray();
			}
		}

		/// <summary>
		/// Gets an array of groups that are removed through this policy instance.
		/// </summary>
		public int[] DeletedMembers
		{
			get
			{
				return _deletedMembers.Values.Select(m => m.Group.Id).ToArray();
			}
		}

		/// <summary>
		/// Gets or sets the description.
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
		/// Gets the localized name text of this policy.
		/// </summary>
		public LocaleString DisplayName
		{
			get
			{
				return GetAttribute("localname", null) as LocaleString;
			}
		}

		/// <summary>
		/// Gets a value indicating if this policy is in use by any object.
		/// </summary>
		public bool InUse
		{
			get
			{
				var type = this.Type;

				if (type == PolicyType.None
					|| (type == PolicyType.System))
				{
					var tables = this.Database.Tables.ToArray();
					if (tables.Any(t => t.GetAttribute("idpolicy", 0) == this.Id))
					{
						return true;
					}

					var fields = this.Database.Tables.Fields.ToArray();
					if (fields.Any(f => f.GetAttribute("idpolicy", 0) == this.Id))
					{
						return true;
					}
				}

				if (type == PolicyType.None
					|| (type == PolicyType.File))
				{
					var documentTemplates = this.Database.DocumentTemplates.ToArray();
					if (documentTemplates.Any(t => t.GetAttribute("idpolicy", 0) == this.Id))
					{
						return true;
					}

					var reports = this.Database.Reports.ToArray();
					if (reports.Any(r => r.GetAttribute("idpolicy", 0) == this.Id))
					{
						return true;
					}

					var filters = this.Database.Filters.ToArray();
					if (filters.Any(f => f.GetAttribute("idpolicy", 0) == this.Id))
					{
						return true;
					}

					var views = this.Database.Views.ToArray();
					if (views.Any(v => v.GetAttribute("idpolicy", 0) == this.Id))
					{
						return true;
					}
				}

				return false;
			}
		}

		/// <summary>
		/// Gets an array of groups that is a part of this policy.
		/// </summary>
		public int[] Members
		{
			get
			{
				return _members.Values.Select(m => m.Group.Id).ToArray();
			}
		}

		/// <summary>
		/// Gets or sets the name of this policy. The name is used as an unique internal identifier.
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
		/// Gets the collection that this policy belongs to.
		/// </summary>
		public PolicyCollection Policies { get; private set; }

		/// <summary>
		/// Gets or sets the type of this policy.
		/// </summary>
		public PolicyType Type
		{
			get
			{
				return (PolicyType)GetAttribute("type", 0);
			}

			set
			{
				SetAttribute("type", (int)value);
			}
		}

		/// <summary>
		/// Gets the policy as an XML element.
		/// </summary>
		public override System.Xml.Linq.XElement Xml
		{
			get
			{
				var xml = base.Xml;

				var list = new List<System.Xml.Linq.XElement>();
				foreach (var m in _members.Values)
				{
					list.Add(m.Xml);
				}

				if (list.Count > 0)
				{
					xml.Add(list.ToArray());
				}

				return xml;
			}
		}

		#endregion

		#region Method: AddMember

		/// <summary>
		/// Adds a member group to this policy.
		/// </summary>
		/// <param name="group">The group to add.</param>
		/// <param name="access">The level of access that the group should get.</param>
		public void AddMember(IGroup group, AccessType access)
		{
			var thegroup = group as Group;
			if (thegroup == null)
			{
				thegroup = Database.Groups.Lookup(group);
			}

			if (thegroup == null)
			{
				throw new ArgumentException("A valid group must be specified.");
			}

			if (thegroup.Id == 1) // Administrators
			{
				access = AccessType.ReadWriteAddDelete;
			}

			PolicyMember member = null;
			if (_deletedMembers.ContainsKey(thegroup.Id))
			{
				member = _deletedMembers[thegroup.Id];
				member.State = ItemState.Undefined;
				member.Access = access;
				_members.Add(thegroup.Id, member);
				_deletedMembers.Remove(thegroup.Id);
			}
			else
			{
				if (!_members.TryGetValue(thegroup.Id, out member))
				{
					member = new PolicyMember(this, thegroup, access, ItemState.New);
					_members.Add(thegroup.Id, member);
				}

				member.Access = access;
			}
		}

		/// <summary>
		/// Adds a member group to this policy.
		/// </summary>
		/// <param name="group">The group to add. You can specify a maximum precision group, ID value, name string or title string.</param>
		/// <param name="access">The level of access that the group should get.</param>
		public void AddMember(object group, AccessType access)
		{
			var g = this.Database.Groups.Lookup(group);
			AddMember(g, access);
		}

		#endregion

		#region Method: CollectBatchItems

		/// <summary>
		/// Collects this instance to the specified batch.
		/// </summary>
		/// <param name="batch">The batch to collect to.</param>
		public override void CollectBatchItems(Batch batch)
		{
			base.CollectBatchItems(batch);

			if (State != ItemState.Deleted)
			{
				foreach (var m in _members.Values)
				{
					m.CollectBatchItems(batch);
				}

				foreach (var m in _deletedMembers.Values)
				{
					m.CollectBatchItems(batch);
				}
			}
		}

		#endregion

		#region Method: GetAccess

		/// <summary>
		/// Gets the applied access level for a specific group.
		/// </summary>
		/// <param name="group">The group that we want the access level for.</param>
		/// <returns>The effetive access level. A null value will always return <see cref="AccessType..None"/>.</returns>
		public AccessType GetAccess(IGroup group)
		{
			if (group != null)
			{
				if (_members.ContainsKey(group.Id))
				{
					return _members[group.Id].Access;
				}
			}

			return AccessType.None;
		}
		
		/// <summary>
		/// Gets the applied access level for a specific group.
		/// </summary>
		/// <param name="group">The group that we want the access level for. You can specify a maximum precision group, ID value, name string or title string.</param>
		/// <returns>The effetive access level. A null value will always return <see cref="AccessType..None"/>.</returns>
		public AccessType GetAccess(object group)
		{
			var g = this.Database.Groups.Lookup(group);
			return this.GetAccess(g);
		}

		#endregion

		#region Method: HasMemberState

		/// <summary>
		/// Determines if this policy instance has any members of the specified state.
		/// </summary>
		/// <param name="state">The state to determine.</param>
		/// <returns>If any members of the specified state exists, <c>true</c> is returned; otherwise <c>false</c>.</returns>
		internal bool HasMemberState(ItemState state)
		{
			if (state == ItemState.Deleted)
			{
				return _deletedMembers.Count > 0;
			}

			return _members.Values.ToList().Any(m => m.State == state);
		}

		#endregion

		#region Method: IsAttributeWriteable

		/// <summary>
		/// Determines whether an attribute can be set explicitly.
		/// </summary>
		/// <param name="name">The name of the attribute to be checked for writeability.</param>
		/// <returns><c>true</c> if the attribute is writeable; otherwise <c>false</c>.</returns>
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
					case "type":
						return false;
				}
			}

			return true;
		}

		#endregion

		#region Method: IsMember

		/// <summary>
		/// Determines if a group is a member of this policy.
		/// </summary>
		/// <param name="group">The group that may or may not be a member.</param>
		/// <returns><c>true</c> if the specified group is a member of this policy; otherwise <c>false</c>.</returns>
		public bool IsMember(IGroup group)
		{
			return group != null && _members.ContainsKey(group.Id);
		}
			
		/// <summary>
		/// Determines if a group is a member of this policy.
		/// </summary>
		/// <param name="group">The group that may or may not be a member. You can specify a maximum precision group, ID value, name string or title string.</param>
		/// <returns><c>true</c> if the specified group is a member of this policy; otherwise <c>false</c>.</returns>
		public bool IsMember(object group)
		{
			var g = this.Database.Groups.Lookup(group);
			return this.IsMember(g);
		}

		#endregion

		#region Method: InitializeMembers

		/// <summary>
		/// Initializes members from XML nodes.
		/// </summary>
		/// <remarks>
		/// This method is only for initializing instances that are composed from existing XML nodes.
		/// </remarks>
		private void InitializeMembers()
		{
			_members.Clear();
			_deletedMembers.Clear();

			if (OwnerElement != null)
			{
				foreach (var e in OwnerElement.Elements("group"))
				{
					Group g = this.Database.Groups.Lookup(e.GetAttributeValueInt("idgroup", 0));
					if (g != null)
					{
						AccessType access = (AccessType)e.GetAttributeValueInt("access", 15);
						_members.Add(g.Id, new PolicyMember(this, g, access, ItemState.Undefined));
					}
				}
			}
		}

		#endregion

		#region Method: Merge

		/// <summary>
		/// Merges the settings of a source policy.
		/// </summary>
		/// <param name="source">The source to merge.</param>
		internal override void Merge(Simple.AttributedItem source)
		{
			this.MergePolicy(source);
			this.MergeMembers(source);
		}

		internal void MergeMembers(Simple.AttributedItem source)
		{
			var policy = source as IPolicy;
			if (policy == null)
			{
				return;
			}

			// Add and update groups.
			foreach (var m in policy.Members)
			{
				var g = this.Database.Groups.Lookup(m);
				if (g != null)
				{
					if (IsMember(g))
					{
						UpdateAccess(g, policy.GetAccess(g));
					}
					else
					{
						AddMember(g, policy.GetAccess(g));
					}
				}
			}

			// Remove groups.
			foreach (int id in policy.DeletedMembers)
			{
				var g = this.Database.Groups.Lookup(id);
				if (g != null)
				{
					if (IsMember(g))
					{
						RemoveMember(g);
					}
				}
			}
		}

		internal void MergePolicy(Simple.AttributedItem source)
		{
			var policy = source as IPolicy;
			if (policy == null)
			{
				return;
			}

			base.Merge(source);
		}

		#endregion

		#region Method: Refresh

		/// <summary>
		/// Populates the policy instance with data from an XML element.
		/// </summary>
		/// <param name="ownerElement">An XML element.</param>
		/// <remarks>
		/// You will lose all changes made to the policy instance since it was first loaded.
		/// </remarks>
		internal override void Refresh(System.Xml.Linq.XElement ownerElement)
		{
			base.Refresh(ownerElement);
			InitializeMembers();
			State = ItemState.Undefined;
		}

		#endregion

		#region Method: RemoveMember

		/// <summary>
		/// Removes a member group from this policy.
		/// </summary>
		/// <param name="group">The group to remove.</param>
		/// <exception cref="RemoveAdministratorGroupAccessException">Admnistrators group cannot be removed.</exception>
		public void RemoveMember(IGroup group)
		{
			if (group != null)
			{
				if (group.Id == 1) // Administrators
				{
					throw new RemoveAdministratorGroupAccessException(this.Name);
				}

				PolicyMember member = null;
				if (_members.TryGetValue(group.Id, out member))
				{
					_members.Remove(member.Id);
				}

				if (member != null && member.State != ItemState.New)
				{
					member.State = ItemState.Deleted;
					_deletedMembers.Add(member.Id, member);
				}
			}
		}
		
		/// <summary>
		/// Removes a member group from this policy.
		/// </summary>
		/// <param name="group">The group to remove. You can specify a maximum precision group, ID value, name string or title string.</param>
		/// <exception cref="RemoveAdministratorGroupAccessException">Admnistrators group cannot be removed.</exception>
		public void RemoveMember(object group)
		{
			var g = this.Database.Groups.Lookup(group);
			this.RemoveMember(g);
		}

		#endregion

		#region Method: ToSimple

		/// <summary>
		/// Converts this instance to a simple policy.
		/// </summary>
		/// <returns>A simple policy.</returns>
		public SimpleItem ToSimple()
		{
			var dictionary = new Dictionary<int, AccessType>();
			foreach (var m in _members.Values)
			{
				dictionary.Add(m.Id, m.Access);
			}

			return new Simple.Policy(Id, ToSimpleAttributes(), Template, dictionary, InUse);
		}

		#endregion

		#region Method: UpdateAccess

		/// <summary>
		/// Updates the access level for a particular group.
		/// </summary>
		/// <param name="group">The group to update. If the group is not a member of this policy, then it's added.</param>
		/// <param name="access">The level of access that the group should get.</param>
		/// <exception cref="ModifyAdministratorGroupAccessException">Admnistrators group must always have read and write access.</exception>
		public void UpdateAccess(IGroup group, AccessType access)
		{
			if (group == null)
			{
				throw new ArgumentException("A valid group must be specified.");
			}

			if (group.Id == 1)
			{
				if (access != AccessType.ReadWriteAddDelete)
				{
					throw new ModifyAdministratorGroupAccessException(this.Name);
				}
			}
			else
			{
				if (access == AccessType.None)
				{
					if (IsMember(group))
					{
						RemoveMember(group);
					}
				}
				else
				{
					if (IsMember(group))
					{
						PolicyMember member = null;
						if (_members.TryGetValue(group.Id, out member))
						{
							member.Access = access;
						}
					}
					else
					{
						AddMember(group, access);
					}
				}
			}
		}
		
		/// <summary>
		/// Updates the access level for a particular group.
		/// </summary>
		/// <param name="group">The group to update. If the group is not a member of this policy, then it's added. You can specify a maximum precision group, ID value, name string or title string.</param>
		/// <param name="access">The level of access that the group should get.</param>
		/// <exception cref="ModifyAdministratorGroupAccessException">Admnistrators group must always have read and write access.</exception>
		public void UpdateAccess(object group, AccessType access)
		{
			var g = this.Database.Groups.Lookup(group);
			this.UpdateAccess(g, access);
		}

		#endregion

		#region Method: Validate

		/// <summary>
		/// Validates the fields content.
		/// </summary>
		/// <exception cref="ItemValidationException">Some content is invalid.</exception>
		public override void Validate()
		{
			base.Validate();
			var pv = new PolicyValidation(this);
			pv.Validate();
		}

		#endregion

		#region Method: ValidateAttributes

		/// <summary>
		/// Validates an attribute setting.
		/// </summary>
		/// <param name="name">The name of the attribute to validate.</param>
		/// <param name="value">The value of the attribute to validate.</param>
		/// <param name="changing"><c>true</c> if the attribute is in process of changing; otherwise <c>false</c>.</param>
		/// <exception cref="ItemValidationException">Attribute is invalid.</exception>
		internal override void ValidateAttribute(string name, object value, bool changing)
		{
			base.ValidateAttribute(name, value, changing);

			switch (name.ToLower())
			{
				case "name":
					var pv = new PolicyValidation(this);
					pv.ValidateName(value != null ? value.ToString() : string.Empty);
					break;
			}
		}

		#endregion
	}
}
