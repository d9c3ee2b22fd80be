/*
 * Keeps the synchronization clients returned by the stored procedure "lsp_syncgetsyncclients". The
 * constructor wraps each returned element in a client object. Refresh runs the procedure again,
 * reuses existing objects matched by id and drops clients that are no longer returned. Lookup by
 * key matches ClientId ignoring case, and ToSimple converts each client into the simple model.
 */
using Nordalix.Database.Administration.Core;
using Nordalix.Database.Administration.Core.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using simple = Nordalix.Database.Administration.Simple;

namespace Nordalix.Database.Administration.Full
{
    public class SynchronizationClientCollection : ItemCollection<SynchronizationClient>
    {
        internal SynchronizationClientCollection(Database database) : base(database)
        {
            // Populates the property with information from the database.
            var clients = this.GetClientsFromDatabase();

            // Loops through all the clients that where not deleted and creates a synchronization client 
            // object.
            foreach (var c in clients)
            {
                // Creates a new sync client object.
                this.Items.Add(new SynchronizationClient(database, this, c));
            }
        }

        /// <summary>
        /// Returns an empty array when the result has no data or no "synchronizationclients"
        /// element. Failures are logged and then rethrown.
        /// </summary>
        private XElement[] GetClientsFromDatabase()
        {
            var clients = new List<XElement>();

            try
            {
                var sp = new StoredProcedure(this.Database, "lsp_syncgetsyncclients");
                var result = sp.Execute(false);

                if (result.Data != null
                    && result.Data.Element("synchronizationclients") != null)
                {
                    clients.AddRange(
                        result.Data.Element("synchronizationclients")
                            .Elements("synchronizationclient"));
                }
            }
            catch (Exception e)
            {
                _log.Error("Failed to get synchronization clients.", e);
                // A bare throw keeps the original stack trace.
                throw;
            }

            return clients.ToArray();
        }

        public override SynchronizationClient Lookup(string key)
        {
            // Returns null when nothing matches. Throws InvalidOperationException if two clients
            // share a ClientId ignoring case.
            return this.Items.SingleOrDefault(sc => string.Compare(sc.ClientId, key, true) == 0);
        }

        public override void Refresh()
        {
            // Clears the collection holding information about deleted items as
            // we are going to refresh all synchronization client objects based
            // on the information loaded from the database. 
            this.DeletedItems.Clear();

            // The fetch runs before Items is cleared, so a failure leaves Items untouched,
            // although DeletedItems is already empty.
            var clients = this.GetClientsFromDatabase();

            var syncedClients = new List<SynchronizationClient>();

            foreach (var c in clients)
            {
                // A missing id attribute is read as 0. A matched client is reused and handed the
                // new element.
                var syncClient = this.Lookup(c.GetAttributeValueInt("idsyncclient", 0));

                if (syncClient == null)
                {
                    // Creates a new sync client object.
                    syncClient = new SynchronizationClient(this.Database, this, c);
                }
                else
                {
                    syncClient.OwnerElement = c;
                }

                syncedClients.Add(syncClient);
            }

            // Clears the list of sync clients as we are going to refresh the 
            // list based on the information loaded from the database. 
            this.Items.Clear();

            // Adds all the items to the collection again.
            foreach (var c in syncedClients)
            {
                // Rebuilds Items in database order, so clients missing from the new result are
                // dropped.
                this.Items.Add(c);
            }
        }

        internal simple.SimpleItemCollection<simple.SynchronizationClient> ToSimple()
        {
            var simpleColl = new simple.SimpleItemCollection<simple.SynchronizationClient>();

            foreach (var sc in this)
            {
                // The "as" cast adds null for any client whose ToSimple returns another type.
                simpleColl.Add(sc.ToSimple() as Simple.SynchronizationClient);
            }

            return simpleColl;
        }
    }
}
