/*
 * Loads a synchronization filter's table setup from a database. A filter with a positive Id reads
 * its stored conditions through a stored procedure. The table collection is built from the
 * database's tables, and the stored conditions then choose the parent table, apply per-table
 * settings and set the auto-correction flag.
 */
namespace Nordalix.Database.Administration.Full.Extensions
{
    using System.Linq;
    using System.Xml.Linq;
    using Nordalix.Database.Administration.Core.Meta;
    using Nordalix.Database.Administration.Core.Utils;
    using Nordalix.Database.Administration.Simple;
    using Nordalix.Database.Administration.Core;

    /// <summary>
    /// Extend the <see cref="Simple.SynchronizationFilter"/> class with database dependant methods.
    /// </summary>
    public static class SynchronizationFilterExtensions
    {
        /// <summary>
        /// Initializes the specified filter item with the specified database.
        /// </summary>
        /// <param name="This">The <see cref="SynchronizationFilter"/> instance.</param>
        /// <param name="database">The database.</param>
        public static void Initialize(this SynchronizationFilter This, Database database)
        {
            if (database == null)
            {
                throw new ArgumentRequiredException("database");
            }

            XElement filterElement = null;
            // Only a positive Id triggers the stored procedure; otherwise filterElement stays null
            // and the stored conditions are not applied.
            if (This.Id > 0)
            {
                var sp = database.StoredProcedures["lsp_syncgetfilter"];
                sp.Parameters["@@idsyncfilter"].Value = This.Id;
                filterElement = sp.Execute(false).Data.Element("syncfilter");
            }

            // The collection is built on every call, including when nothing was read from the
            // stored procedure.
            SynchronizationTableCollection tables = new SynchronizationTableCollection();
            tables.Initialize(This, database.Tables);
            
            if (This.Id > 0 && filterElement != null)
            {
                var tablesXml = filterElement.Elements("synccondition").ToArray();
                // The parent is the first condition whose tablepriority is 1; a missing attribute
                // reads as 0 and is never chosen.
                XElement parentTableXml = tablesXml.FirstOrDefault(t => t.GetAttributeValueInt("tablepriority", 0) == 1);
                if (parentTableXml != null)
                {
                    // An idtable that is missing or matches no table in the collection leaves the
                    // parent unset.
                    var parent = tables.Lookup(parentTableXml.GetAttributeValueInt("idtable", 0));
                    if (parent != null)
                    {
                        This.SetParentTable(parent);
                    }
                }

                tables.ApplySourceElement(tablesXml);
                This.IsAutoCorrected = tables.IsAutoCorrected(tablesXml);
                // Clearing the dirty flags last stops the values loaded just above from counting
                // as unsaved changes.
                tables.IsDirty = false;
            }
        }
    }
}
