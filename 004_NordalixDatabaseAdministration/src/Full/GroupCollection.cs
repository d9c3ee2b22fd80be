/*
 * Tracks user groups and their memberships for batch saving. GroupMember links one group to either
 * a user or a subgroup, copies that member's id, and carries an ItemState that decides its output.
 * New and Modified members write their XML through CollectBatchXml, while Deleted members expose
 * it through DeletedMemberBatchXml. CollectBatchItems queues a member only while the linked user
 * or subgroup is not itself deleted. GroupCollection loads every "group" element, adds groups
 * blank, by name or from a simple copy, deletes any group whose add fails, and refreshes or
 * converts groups like the other collections.
 */
using System;
using System.Xml.Linq;
using Nordalix.Database.Administration.Core.Utils;
using System.Collections.Generic;
using Nordalix.Database.Administration.Core;
using Nordalix.Database.Administration.Simple;
using System.Linq;

namespace Nordalix.Database.Administration.Full
{
    /// <summary>
    /// Holds information about a group member.
    /// </summary>
    /// <remarks>
    /// A member of a group can be a either a user or a sub group.
    /// </remarks>
    internal class GroupMember :
        Full.Interfaces.IBatchItem,
        IItem,
        Nordalix.Database.Administration.Full.Interfaces.IDeletedMemberBatchItem
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GroupMember"/> class.
        /// </summary>
        /// <param name="group">
        /// Group that the member is associated with.
        /// </param>
        /// <param name="user">
        /// User associated with the member.
        /// </param>
        /// <param name="state">
        /// The state of the member.
        /// </param>
        internal GroupMember(Group group, User user, ItemState state)
        {
            // Both arguments are required. A null group or user throws ArgumentException before
            // any property is set.
            if (group == null)
            {
                throw new System.ArgumentException("group must be specified.");
            }

            if (user == null)
            {
                throw new System.ArgumentException("user must be specified.");
            }

            this.Group = group;
            this.User = user;
            // Subgroup is cleared explicitly because Xml and CollectBatchItems check it before
            // User. A user member must have it null to serialize as a user element.
            this.Subgroup = null;
            // The member's Id is the user's id, so a user member and a subgroup member can carry
            // the same Id value.
            this.Id = user.Id;
            this.State = state;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GroupMember"/> class.
        /// </summary>
        /// <param name="group">
        /// Group that the member is associated with.
        /// </param>
        /// <param name="subgroup">
        /// Subgroup associated with the member.
        /// </param>
        /// <param name="state">
        /// The state of the member.
        /// </param>
        internal GroupMember(Group group, Group subgroup, ItemState state)
        {
            if (group == null)
            {
                throw new System.ArgumentException("group must be specified.");
            }

            if (subgroup == null)
            {
                throw new System.ArgumentException("subgroup must be specified.");
            }

            this.Group = group;
            // The mirror of the user constructor: User stays null and Id becomes the subgroup's
            // id.
            this.Subgroup = subgroup;
            this.User = null;
            this.Id = subgroup.Id;
            this.State = state;
        }
        #endregion

        #region Properties

        public System.Xml.Linq.XElement DeletedMemberBatchXml
        {
            get
            {
                // Only a deleted member produces deletion XML: its own element nested inside a
                // group element for the owning group. For example, group 5 and user 12 give a
                // group element with idgroup 5 that contains a user element with idgroup 5 and
                // iduser 12. Any other state returns null.
                if (this.State == ItemState.Deleted)
                {
                    return new XElement(
                        "group",
                        new XAttribute("idgroup", this.Group.Id),
                        this.Xml);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Gets the group that the member is associated with.
        /// </summary>
        public Group Group { get; private set; }

        /// <summary>
        /// Gets the ID associated with the member.
        /// </summary>
        public int Id { get; private set; }

        /// <summary>
        /// Gets or sets the state of the member.
        /// </summary>
        public ItemState State { get; internal set; }

        /// <summary>
        /// Gets the subgroup associated with the member.
        /// </summary>
        public Group Subgroup { get; private set; }

        /// <summary>
        /// Gets the user associated with the member.
        /// </summary>
        public User User { get; private set; }

        /// <summary>
        /// Gets the member as an XElement.
        /// </summary>
        internal XElement Xml
        {
            get
            {
                // Subgroup is checked before User. Each constructor sets exactly one of them, so
                // the exception is reached only if neither is set.
                if (this.Subgroup != null)
                {
                    return new XElement(
                        "group",
                        new XAttribute("idgroup", this.Group.Id),
                        new XAttribute("idsubgroup", this.Subgroup.Id));
                }
                else if (this.User != null)
                {
                    return new XElement(
                        "user",
                        new XAttribute("idgroup", this.Group.Id),
                        new XAttribute("iduser", this.User.Id));
                }
                else
                {
                    throw new Exception(
                        "A member must be linked to either a user or a sub group.");
                }
            }
        }

        #endregion

        #region Methods

        public void CollectBatchItems(Batch batch)
        {
            // Members in state None are never queued, and any other member is added at most once.
            // A member is added only while its linked subgroup or user is not Deleted. A member
            // whose subgroup is deleted falls through to the user check, finds User null, and adds
            // nothing.
            if (this.State != ItemState.None)
            {
                if (this.Subgroup != null  &&
                    this.Subgroup.State != ItemState.Deleted)
                {
                    batch.AddItem(this);
                    return;
                }

                if (this.User != null &&
                    this.User.State != ItemState.Deleted)
                {
                    batch.AddItem(this);
                    return;
                }
            }
        }

        public void CollectBatchXml(List<XElement> batch)
        {
            // Only New and Modified members write XML, each wrapped in an outer group element.
            // Deleted and None add nothing here, because deletions go through
            // DeletedMemberBatchXml.
            switch (this.State)
            {
                case ItemState.New:
                case ItemState.Modified:
                    batch.Add(new XElement("group", this.Xml));
                    break;
            }
        }
        #endregion
    }

    /// <summary>
    /// Collection of groups with various users. This is roughly analogous to roles
    /// in other organisation schemes.
    /// </summary>
    public class GroupCollection :
        AttributedItemCollection<Group>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GroupCollection"/> class.
        /// </summary>
        /// <param name="database">
        /// The database that the collection is associated with.
        /// </param>
        /// <remarks>
        /// This constructor is internal to prevent others than the <see cref="Database"/>
        /// class from instantiating a collection.
        /// Group management require elevated privilegies.
        /// </remarks>
        internal GroupCollection(Database database)
            : base(database)
        {
            // One Group is created per element, in document order.
            this.Items.AddRange(
                database.DatabaseStructure.Elements("group").Select(
                    i => new Group(database, this, i)));
        }

        /// <summary>
        /// Accepts only a simple group in the New state whose id is absent and whose non-blank name
        /// is unused, ignoring case. includeMembers selects Merge when true and MergeGroup
        /// otherwise, and either runs after the group is already in Items.
        /// </summary>
        internal Group Add(Nordalix.Database.Administration.Simple.Group simpleGroup,
            bool includeMembers)
        {
            if (simpleGroup == null)
            {
                throw new ArgumentRequiredException("simpleGroup");
            }

            if (simpleGroup.State != ItemState.New)
            {
                throw new ItemStateException(
                    "group", simpleGroup.Id, simpleGroup.State, ItemState.New);
            }

            if (this.Lookup(simpleGroup.Id) != null)
            {
                throw new ItemAlreadyAddedException("group", simpleGroup.Id);
            }

            // Abort if a group with the same name already exists.
            if (!string.IsNullOrWhiteSpace(simpleGroup.Name) &&
                this.Lookup(simpleGroup.Name) != null)
            {
                throw new ItemAlreadyExistsException("group", simpleGroup.Name);
            }

            Group group = null;
            try
            {
                // The simple group's Id is passed on, so the full group keeps its identity.
                group = new Group(this.Database, this, simpleGroup.Id);
                this.Items.Add(group);

                if (includeMembers)
                {
                    group.Merge(simpleGroup);
                }
                else
                {
                    group.MergeGroup(simpleGroup);
                }

                GroupCollection._log.Info("Added group.");
            }
            catch (Exception ex)
            {
                if (group != null)
                {
                    group.Delete();
                }

                throw new AddItemException("group", ex);
            }

            return group;
        }
        /// <summary>
        /// Adds a new <see cref="Group"/> to the collection.
        /// </summary>
        /// <returns>
        /// The newly added <see cref="Group"/>.
        /// </returns>
        internal Group Add()
        {
            Group group = null;

            try
            {
                // A blank group with no name. Unlike the other overloads, this one writes no log
                // entry.
                group = new Group(this.Database, this);

                // Newly created instances need to be added to the collection.
                this.Items.Add(group);
            }
            catch (Exception ex)
            {
                if (group != null)
                {
                    // Delete the group if any exception was thrown.
                    group.Delete();
                }

                throw new AddItemException("group", ex);
            }

            return group;
        }

        /// <summary>
        /// Adds a new <see cref="Group"/> to the collection.
        /// </summary>
        /// <param name="name">
        /// Name of the new group.
        /// </param>
        /// <returns>
        /// The newly added <see cref="Group"/>.
        /// </returns>
        public Group Add(string name)
        {
            Group group = null;

            try
            {
                group = new Group(this.Database, this);

                // Newly created instances need to be added to the collection.
                this.Items.Add(group);

                // The name is set only after the group joins Items, so an exception from the
                // setter leaves the group for Delete in the catch block.
                group.Name = name;

                GroupCollection._log.InfoFormat(
                    "Added group. [name={0}]", name);
            }
            catch (Exception ex)
            {
                if (group != null)
                {
                    // Delete the group if any exception was thrown.
                    group.Delete();
                }

                throw new AddItemException("group", name, ex);
            }

            return group;
        }

        /// <summary>
        /// Returns the group with the specfied name.
        /// </summary>
        /// <param name="key">
        /// Name of the group to find.
        /// </param>
        /// <returns>
        /// The <see cref="Group"/> with the specified name.
        /// </returns>
        public override Group Lookup(string key)
        {
            // Exact match ignoring case. SingleOrDefault throws InvalidOperationException if two
            // groups match.
            return this.Items.SingleOrDefault(g => string.Compare(g.Name, key, true) == 0);
        }

        /// <summary>
        /// Parses a <see cref="Group"/> from an XML element.
        /// </summary>
        /// <param name="element">
        /// The <see cref="System.Xml.Linq.XElement"/> to parse.
        /// </param>
        /// <returns>
        /// A <see cref="Group"/>.
        /// </returns>
        protected override Group ProvideItemFromElement(XElement element)
        {
            // Is there an existing group?
            Group group = this.Lookup(element.GetAttributeValueInt("idgroup", 0));

            // The id comes from the idgroup attribute, or 0 when it is absent. A matching group is
            // refreshed in place so existing references stay valid; otherwise a new Group is built
            // from the element.
            if (group != null)
            {
                group.Refresh(element);
            }
            else
            {
                // No existing group with the given id.
                group = new Group(this.Database, this, element);
            }

            return group;
        }

        /// <summary>
        /// Refreshes the collection by updating its data from the database.
        /// </summary>
        public override void Refresh()
        {
            // Hands the current group elements of the database structure to the base Refresh
            // overload.
            this.Refresh(this.Database.DatabaseStructure.Elements("group"));
        }

        internal SimpleItemCollection<Nordalix.Database.Administration.Simple.Group> ToSimple()
        {
            SimpleItemCollection<Nordalix.Database.Administration.Simple.Group> collection =
                new SimpleItemCollection<Nordalix.Database.Administration.Simple.Group>();

            // Converts a snapshot of the collection, one simple group per item, in collection
            // order.
            foreach (Group group in this.ToArray())
            {
                collection.Add(group.ToSimple() as Nordalix.Database.Administration.Simple.Group);
            }

            return collection;
        }
    }
}
