/*
 * Holds a policy: its attributes, its group memberships with their access types, and the ids of
 * removed groups, all serialized as data members. Group 1 gets ReadWriteAddDelete when added,
 * can't be removed, and rejects any other access. Membership changes mark the policy Modified.
 * UpdateAccess adds, changes or removes a membership depending on the access given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Nordalix.Database.Administration.Core;
using Nordalix.Database.Administration.Core.Templates;

namespace Nordalix.Database.Administration.Simple
{
    [DataContract(IsReference = true)]
    public class Policy : AttributedItem, IPolicy
    {
        #region Serialized fields

        /// <summary>
        /// Ids of groups removed through RemoveMember. Adding a group again takes its id out of
        /// this list.
        /// </summary>
        [DataMember]
        internal List<int> _deletedMembers = new List<int>();
        /// <summary>
        /// Maps each member group's id to its access. A group is a member exactly when its id is a
        /// key.
        /// </summary>
        [DataMember]
        internal Dictionary<int, AccessType> _members = new Dictionary<int, AccessType>();

        #endregion

        internal Policy(int id, Dictionary<string, Core.Attribute> attributes, Template template, Dictionary<int, AccessType> members, bool inUse)
            : base(attributes, template)
        {
            Id = id;
            // Negative ids start New; all others start Undefined.
            if (id < 0)
            {
                State = ItemState.New;
            }
            else
            {
                State = ItemState.Undefined;
            }

            InUse = inUse;
            // A null dictionary keeps the empty one created by the field initializer.
            if (members != null)
            {
                _members = members;
            }
        }

        #region Public properties

        public int[] DeletedMembers
        {
            get { return this._deletedMembers.ToArray(); }
        }

        public string Description
        {
            get { return GetAttribute("description") as string; }
            set { SetAttribute("description", value); }
        }

        public LocaleString DisplayName
        {
            get { return GetAttribute("localname", null) as LocaleString; }
        }

        [DataMember]
        public bool InUse
        {
            get;
            internal set;
        }

        public int[] Members
        {
            get
            {
                return this._members.Keys.ToList().ToArray();
            }
        }

        public string Name
        {
            get { return GetAttribute("name") as string; }
            set { SetAttribute("name", value); }
        }

        public PolicyType Type
        {
            get
            {
                Core.Attribute attribute = this.Attribute("type");
                if (attribute == null)
                {
                    // Without a type attribute the policy reports PolicyType.All. Otherwise the
                    // attribute's option value is cast to the enum.
                    return PolicyType.All;
                }
                else
                {
                    return (PolicyType)(attribute.Value as AttributeMetadataOption).Value;
                }
            }
            set { SetAttribute("type", (int)value); }
        }

        #endregion

        #region Public methods

        public void AddMember(IGroup group, AccessType access)
        {
            if (group == null)
            {
                throw new ArgumentException("A valid group must be specified.");
            }

            // Group 1 is always added with ReadWriteAddDelete, whatever access is passed. A group
            // that is already a member keeps its current access.
            if (group.Id == 1)
            {
                access = AccessType.ReadWriteAddDelete;
            }

            if (!this._members.ContainsKey(group.Id))
            {
                this._members.Add(group.Id, access);
                State = ItemState.Modified;
            }

            if (this._deletedMembers.Contains(group.Id))
            {
                this._deletedMembers.Remove(group.Id);
                State = ItemState.Modified;
            }
        }

        public AccessType GetAccess(IGroup group)
        {
            if (group == null || !this._members.ContainsKey(group.Id))
            {
                return AccessType.None;
            }
            else
            {
                return this._members[group.Id];
            }
        }

        internal override bool IsAttributeWriteable(string name)
        {
            if (!base.IsAttributeWriteable(name))
            {
                return false;
            }

            // System policies can't change their name or type, compared ignoring case. Other
            // attributes follow the base rule.
            if (IsSystem)
            {
                switch (name.ToLower())
                {
                    case "name":
                    case "type":
                        return false;
                    default:
                        break;
                }
            }
            return true;
        }

        public bool IsMember(IGroup group)
        {
            if (group == null)
            {
                return false;
            }

            return this._members.ContainsKey(group.Id);
        }

        public void RemoveMember(IGroup group)
        {
            if (group != null && this._members.ContainsKey(group.Id))
            {
                // Removing group 1 throws, but only when it is a member. A null group or a
                // non-member is ignored.
                if (group.Id == 1)
                {
                    throw new RemoveAdministratorGroupAccessException(Name);
                }
                this._members.Remove(group.Id);
                // An id is recorded at most once in the deleted list.
                if (!this._deletedMembers.Contains(group.Id))
                {
                    this._deletedMembers.Add(group.Id);
                }
                State = ItemState.Modified;
            }
        }

        public void UpdateAccess(IGroup group, AccessType access)
        {
            if (group == null)
            {
                throw new ArgumentException("A valid group must be specified.");
            }

            if (group.Id == 1)
            {
                // All access modifications on the administrator group are not allowed
                // except when a group is assigned with readwritead access, which is the
                // minimum required access to be able to administrate the database.
                if (access == AccessType.ReadWriteAddDelete)
                {
                    return;
                }
                else
                {
                    throw new ModifyAdministratorGroupAccessException(Name);
                }
            }

            // Passing None removes an existing member. Any other access adds a non-member, or
            // overwrites a member's access and marks the policy Modified even when the access is
            // unchanged.
            if (access != AccessType.None)
            {
                if (!IsMember(group))
                {
                    AddMember(group, access);
                }
                else
                {
                    this._members[group.Id] = access;
                    State = ItemState.Modified;
                }
            }
            else
            {
                if (IsMember(group))
                {
                    RemoveMember(group);
                }
            }
        }

        #endregion Public methods
    }
}
