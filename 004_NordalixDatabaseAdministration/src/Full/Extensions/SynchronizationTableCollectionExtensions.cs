using System.Linq;
using System.Xml.Linq;
using Nordalix.Database.Administration.Core.Utils;

namespace Nordalix.Database.Administration.Full.Extensions
{
    internal static class SynchronizationTableCollectionExtensions
    {
        /// <summary>
        /// Fills the collection with one synchronization table per table of the database, ties it to
        /// the filter, and links each table to its parent and child tables.
        /// </summary>
        internal static void Initialize(
            this Simple.SynchronizationTableCollection This,
            Simple.SynchronizationFilter filter,
            TableCollection tables)
        {
            filter.Tables = This;

            foreach (Table table in tables)
            {
                var synchronizationTable = new Simple.SynchronizationTable();
                synchronizationTable.Initialize(filter, table);
                This.Insert(synchronizationTable);
            }

            foreach (Table table in tables)
            {
                var synchronizationTable = This.Lookup(table.Id);
                synchronizationTable.LoadParentCollection(This, table);
                synchronizationTable.LoadChildCollection(This, table);
            }
        }

        /// <summary>
        /// Applies the stored conditions and parent settings to the tables they name.
        /// </summary>
        internal static void ApplySourceElement(
            this Simple.SynchronizationTableCollection This,
            XElement[] syncconditions)
        {
            foreach (var table in This)
            {
                var element = Find(syncconditions, table);
                if (element != null)
                {
                    table.LoadConditionsFromSource(element);
                    table.ApplyParentSettingsFromSourceElement(element);
                }
            }
        }

        /// <summary>
        /// Gets whether the stored conditions differ from what the tables now say.
        /// </summary>
        internal static bool IsAutoCorrected(
            this Simple.SynchronizationTableCollection This,
            XElement[] syncconditions)
        {
            return This.ToArray().Any(t => t.IsAutoCorrected(Find(syncconditions, t)));
        }

        private static XElement Find(XElement[] syncconditions, Simple.SynchronizationTable table)
        {
            return syncconditions.FirstOrDefault(e => e.GetAttributeValueInt("idtable", 0) == table.Id);
        }
    }
}
