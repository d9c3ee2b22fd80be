/*
 * Presents a synchronization client as a view over its XML element. Id is read once in the
 * constructor, but every other property re-reads an attribute of the owner element on each access,
 * so changes to that element show through at once. User and ResetBeforeNextSynchronization live
 * only on the object and are never written to the element.
 */
using Nordalix.Database.Administration.Core;
using Nordalix.Database.Administration.Core.Utils;
using System;
using System.Runtime.Serialization;
using System.Xml.Linq;
namespace Nordalix.Database.Administration.Simple
{
    [DataContract]
    public class SynchronizationClient : SimpleItem
    {
        internal SynchronizationClient(XElement ownerElement, User user)
        {
            // Checked before the Id read, which would otherwise dereference a null element.
            if (ownerElement == null)
                throw new ArgumentException("ownerElement must be specified.");

            // Id is fixed at construction, so a later change to "idsyncclient" on the element is
            // not reflected.
            this.Id = ownerElement.GetAttributeValueInt("idsyncclient");
            this.OwnerElement = ownerElement;
            this.User = user;
            this.ResetBeforeNextSynchronization = false;
        }

        public string ClientId
        {
            get { return this.OwnerElement.GetAttributeValueString("syncclientid"); }
        }

        public string ComputerName
        {
            get { return this.OwnerElement.GetAttributeValueString("computername"); }
        }

        public string FullName
        {
            get { return this.OwnerElement.GetAttributeValueString("fullname"); }
        }

        public bool Inactive
        {
            get { return this.OwnerElement.GetAttributeValueBool("inactive"); }
        }

        public int Increment
        {
            get { return this.OwnerElement.GetAttributeValueInt("increment"); }
        }

        public DateTime LastSyncBegin
        {
            get { return this.OwnerElement.GetAttributeValueDateTime("lastsyncbegin"); }
        }

        public DateTime LastSyncEnd
        {
            get { return this.OwnerElement.GetAttributeValueDateTime("lastsyncend"); }
        }

        public int LastSyncStatus
        {
            get { return this.OwnerElement.GetAttributeValueInt("lastsyncstatus"); }
        }

        /// <summary>
        /// Among this class's own members, only the element is marked for serialization. The
        /// attribute-backed properties are rebuilt from it.
        /// </summary>
        [DataMember]
        private XElement OwnerElement { get; set; }
        /// <summary>
        /// Not stored in the owner element. It always starts false.
        /// </summary>
        public bool ResetBeforeNextSynchronization { get; set; }

        public int Seed
        {
            get { return this.OwnerElement.GetAttributeValueInt("seed"); }
        }

        public User User { get; private set; }

        public string UserName
        {
            get { return this.OwnerElement.GetAttributeValueString("username"); }
        }
    }
}
