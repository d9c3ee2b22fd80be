using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Nordalix.Database.Administration.Core;
using Nordalix.Database.Administration.Full.Interfaces;

namespace Nordalix.Database.Administration.Full
{
	/// <summary>
	/// Represents an member of a <c>Policy</c> in the target database.
	/// </summary>
	public class PolicyMember : IBatchItem, IItem
	{
		private AccessType _access;

        internal PolicyMember(Policy policy, Group group, AccessType access, ItemState state)
		{
            if (policy == null)
				throw new ArgumentException("policy must be specified.");
            if (group == null)
				throw new ArgumentException("group must be specified.");

            this.Id = group.Id;
			this.Policy = policy;
			this.Group = group;
			this.Access = access;
			this.State = state;
		}

        /// <summary>
        /// Gets or sets the access.
        /// </summary>
        /// <value>The access.</value>
		public AccessType Access
		{
            get { return _access; }
            set 
            { 
                if (_access != value)
                {
                    this._access = value; 
                    this.State = ItemState.Modified;
                }
            }
		}

        /// <summary>
        /// Gets the id.
        /// </summary>
        /// <value>The id.</value>
        public int Id { get; private set; }
        
        /// <summary>
        /// Gets the <c>Group</c> of the member.
        /// </summary>
        /// <value>The <c>Group</c>.</value>
		public Group Group { get; private set; }

        /// <summary>
        /// Gets the <c>Policy</c> of the member.
        /// </summary>
        /// <value>The <c>Policy</c>.</value>
        public Policy Policy { get; private set; }

        /// <summary>
        /// Gets the state of the item.
        /// </summary>
        /// <remarks>The state indicates whether the item is new, loaded, modified or deleted when changes are saved to the target database.</remarks>
        /// <value>The state.</value>
        public ItemState State { get; internal set; }

		internal XElement Xml
		{
			get
			{
                return new XElement("group",
                        new XAttribute("idpolicy", this.Policy.Id),
                        new XAttribute("idgroup", this.Group.Id),
								new XAttribute("access", (int)this.Access));
			}
		}

        /// <summary>
        /// Collect the items that have been changed.
        /// </summary>
        /// <param name="batch">The <c>Batch</c>.</param>
        public void CollectBatchItems(Batch batch)
        {
            if (this.State != ItemState.Loaded && 
                this.Group != null && 
                this.Group.Id != 1)
            {
                batch.AddItem(this);
            }
		}

		/// <summary>
        /// Gather new or changed policy members to be saved.
		/// </summary>
        /// <param name="batch">The <c>List</c> of <c>XElement</c>s.</param>
        public void CollectBatchXml(List<XElement> batch)
        {
            if (this.State != ItemState.Loaded)
            {
                batch.Add(new XElement("policy", this.Xml));
            }
        }
	}
}
