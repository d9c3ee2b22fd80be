using System;
using System.Linq;
using System.Xml.Linq;
using Nordalix.Database.Administration.Core;
using Nordalix.Database.Administration.Core.Utils;
using Nordalix.Database.Administration.Full.Interfaces;

namespace Nordalix.Database.Administration.Full
{
	/// <summary>
	/// Represents an client participating in a synchronization publication in the target database.
	/// </summary>
	public class SynchronizationClient : Item, ISimpleConverter
	{
		internal SynchronizationClient(Database database, SynchronizationClientCollection clients, XElement ownerElement) : base(database, clients)
		{
            if (clients == null)
                throw new ArgumentException("clients must be specified.");
			if (ownerElement == null)
				throw new ArgumentException("ownerElement must be specified.");

			this.SynchronizationClients = clients;
			this.Id = ownerElement.GetAttributeValueInt("idsyncclient");
			this.OwnerElement = ownerElement;
			this.User = this.Database.Users.Lookup(this.UserName);
            this.IsDeleted = false;
		}

		/// <summary>
		/// Gets the client id.
		/// </summary>
		/// <value>The client id.</value>
		public string ClientId
		{
            get { return this.OwnerElement.GetAttributeValueString("syncclientid"); }
		}

		/// <summary>
		/// Gets the name of the workstation participating in the synchronization.
		/// </summary>
		/// <value>The name of the computer.</value>
		public string ComputerName
		{
            get { return this.OwnerElement.GetAttributeValueString("computername"); }
		}

		/// <summary>
		/// Gets the full name of the user participating in the synchronization.
		/// </summary>
		/// <remarks>The full name is a concatenation of user's name and the Windows user account of the workstation.</remarks>
		/// <value>The full name.</value>
		public string FullName
		{
            get { return this.OwnerElement.GetAttributeValueString("fullname"); }
		}

		/// <summary>
		/// Gets a value indicating whether the client is inactive.
		/// </summary>
		/// <value><c>true</c> if inactive; otherwise, <c>false</c>.</value>
		public bool Inactive
		{
            get { return this.OwnerElement.GetAttributeValueBool("inactive"); }
		}

		/// <summary>
		/// Gets the id range stepping.
		/// </summary>
		/// <value>The increment.</value>
		public int Increment
		{
            get { return this.OwnerElement.GetAttributeValueInt("increment"); }
		}

        private bool IsDeleted { get; set; }

		/// <summary>
		/// Gets the date of last synchronization begining.
		/// </summary>
		/// <value>The last sync begin.</value>
		public DateTime LastSyncBegin
		{
            get { return this.OwnerElement.GetAttributeValueDateTime("lastsyncbegin"); }
		}

		/// <summary>
		/// Gets the date of last synchronization ending.
		/// </summary>
		/// <value>The last sync end.</value>
		public DateTime LastSyncEnd
		{
            get { return this.OwnerElement.GetAttributeValueDateTime("lastsyncend"); }
		}

		/// <summary>
		/// Gets the status on last synchronization.
		/// </summary>
		/// <value>The last sync status.</value>
		public int LastSyncStatus
		{
            get { return this.OwnerElement.GetAttributeValueInt("lastsyncstatus"); }
		}

		internal XElement OwnerElement { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether client should be reset on the next synchronization.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if reset; otherwise, <c>false</c>.
		/// </value>
		public bool ResetBeforeNextSynchronization { get; set; }

		/// <summary>
		/// Gets the id range seed.
		/// </summary>
		/// <value>The seed.</value>
		public int Seed
		{
            get { return this.OwnerElement.GetAttributeValueInt("seed"); }
		}

		/// <summary>
		/// Gets the synchronization clients.
		/// </summary>
		/// <value>
		/// The synchronization clients.
		/// </value>
        public SynchronizationClientCollection SynchronizationClients { get; private set; }

		/// <summary>
		/// Gets the user.
		/// </summary>
		/// <value>The user.</value>
        public User User { get; private set; }

		/// <summary>
		/// Gets the name of the user.
		/// </summary>
		/// <value>The name of the user.</value>
		public string UserName
		{
            get { return this.OwnerElement.GetAttributeValueString("username"); }
		}

		internal override void CollectBatchItems(Batch batch)
		{
			if (this.State == ItemState.Deleted)
			{
				batch.AddItem(this);
			}
		}

		internal override bool Execute(Batch batch)
		{
			if (this.State == ItemState.Deleted && !this.IsDeleted)
			{
				try
				{
					StoredProcedure procedure = new StoredProcedure(this.Database, "lsp_removesyncclient");
					procedure.Parameters.Add("@@user", this.UserName);
					procedure.Parameters.Add("@@syncclientid", this.ClientId);
					procedure.Execute(false);
                    this.IsDeleted = true;
				}
				catch (Exception ex)
				{
					_log.ErrorFormat("Failed to delete synchronization client. [id={0}, client id={1}, error={2}]", this.Id, this.ClientId, ex.Message);
					throw;
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns a serializable version of the item.
		/// </summary>
		/// <returns>A simple item.</returns>
		public Core.SimpleItem ToSimple()
		{
			Simple.User user = null;
			if (this.User != null)
			{
				user = this.User.ToSimple() as Simple.User;
			}

			return new Simple.SynchronizationClient(this.OwnerElement, user);
		}
	}
}
