/*
 * Extension methods that set up a SynchronizationTable from a Table definition and a stored XML
 * source element. Initialize copies identity and label data and creates the query.
 * LoadParentCollection and LoadChildCollection follow relation fields to related tables in the
 * shared SynchronizationTableCollection, so that collection must already hold every table they
 * should find. LoadConditionsFromSource and ApplyParentSettingsFromSourceElement apply stored
 * query conditions and active parents. IsAutoCorrected reports whether the stored element
 * disagrees with the table's current state.
 */
using System;
using System.Xml.Linq;
using Nordalix.Database.Administration.Core;
using Nordalix.Database.Administration.Core.Utils;
using Nordalix.Database.Administration.Simple;
using System.Collections.Generic;
using System.Linq;

namespace Nordalix.Database.Administration.Full.Extensions
{
    internal static class SynchronizationTableExtensions
    {
        internal static void ApplyParentSettingsFromSourceElement(
           this SynchronizationTable This,
           XElement sourceElement)
        {
            // All parents are deactivated first, so only those listed in the element end up
            // active. A stand-alone table keeps none active, and its sourceElement is never read.
            This.Parents.DeactivateAll();
            if (!This.IsStandAlone && sourceElement.Element("parents") != null)
            {
                foreach (var parentElement in sourceElement.Element("parents").Elements("parent"))
                {
                    This.Parents.Activate(parentElement);
                }
            }
        }

        internal static void Initialize(
            this SynchronizationTable This,
            Simple.SynchronizationFilter filter,
            Table sourceTable)
        {
            This.Filter = filter;
            This.Id = sourceTable.Id;
            This.Name = sourceTable.Name;
            This.LabelName = sourceTable.Label.Name;
            This.LabelValue = sourceTable.Label.Value;
            This.Priority = 0;
            // Activity follows the sign of the filter id: for example, id -1 gives IsActive true,
            // while id 5 gives false.
            This.IsActive = filter.Id < 0;
            This.Query = new SynchronizationQuery(This);
            This.DisplayName = sourceTable.DisplayName.GetString();
            // Falls back to the internal name when the localized display name is empty or
            // whitespace.
            if (String.IsNullOrWhiteSpace(This.DisplayName))
            {
                This.DisplayName = This.Name;
            }
        }

        internal static bool IsAutoCorrected(this SynchronizationTable This, XElement sourceElement)
        {
            // A missing source element always counts as auto-corrected.
            if (sourceElement == null)
            {
                return true;
            }

            // A missing tablepriority reads as -1, which counts as active because it is below 999.
            int tablePriority = sourceElement.GetAttributeValueInt("tablepriority", -1);

            // Priority 999 or more means inactive: 999 gives false and 5 gives true, and any
            // mismatch with IsActive reports a correction.
            bool isActive = tablePriority < 999;
            if (isActive != This.IsActive)
            {
                return true;
            }

            if (tablePriority == 1 && This.Priority != 1)
            {
                return true;
            }

            // Priorities 2 through 998 require the parents to be active.
            if (tablePriority > 1 && tablePriority < 999 && !This.Parents.IsActive)
            {
                return true;
            }

            // Descendants collects parent elements at any depth, not only those directly under a
            // parents element.
            var parents = sourceElement.Descendants("parent").ToArray();
            return This.Parents.IsAutoCorrected(parents);
        }

        /// <summary>
        /// Looks in the parents list of syncConditions for a parent whose idtable equals idtable
        /// and whose field equals fieldname, ignoring case; a missing element or list gives false.
        /// </summary>
        private static bool IsParentActive(XElement syncConditions, int idtable, string fieldname)
        {
            if (syncConditions == null)
            {
                return false;
            }

            var parents = syncConditions.Element("parents");
            if (parents == null)
            {
                return false;
            }

            // A parent without an idtable attribute reads as 0 and so matches only idtable 0.
            var parent = parents
                .Elements("parent")
                .FirstOrDefault(
                    p =>
                    p.GetAttributeValueInt("idtable") == idtable &&
                    String.Compare(
                        p.GetAttributeValueString("field"), fieldname, true) == 0);

            return parent != null;
        }

        internal static void LoadChildCollection(
            this SynchronizationTable This,
            SynchronizationTableCollection tables,
            Table sourceTable)
        {
            var children = new List<SynchronizationTable>();

            foreach (var field in sourceTable.Fields)
            {
                RelationField relationField = field as RelationField;
                // Only non-single relation fields that point to another table produce children,
                // and related tables that are not in the collection are skipped.
                if (relationField != null && !relationField.IsSingle)
                {
                    if (relationField.RelatedTable.Id != This.Id)
                    {
                        var childTable = tables.Lookup(relationField.RelatedTable.Id);
                        if (childTable != null)
                        {
                            children.Add(childTable);
                        }
                    }
                }
            }

            // A related table that is reached through two fields is added twice, because the list
            // is not deduplicated.
            This.Children = children.ToArray();
        }

        internal static void LoadConditionsFromSource(
           this SynchronizationTable This,
           XElement sourceElement)
        {
            if (sourceElement == null)
            {
                throw new ArgumentRequiredException("sourceElement");
            }

            // This overwrites the IsActive value that Initialize set. Query must already exist, so
            // Initialize has to run before this method.
            This.IsActive = (sourceElement.Element("query") != null);
            if (This.IsActive)
            {
                This.Query.Conditions.LoadConditions(
                    sourceElement.Element("query").Element("conditions"), true);
            }
        }

        internal static void LoadParentCollection(
            this SynchronizationTable This,
            SynchronizationTableCollection tables,
            Table sourceTable)
        {
            var parents = new SynchronizationParentCollection(This);

            foreach (var field in sourceTable.Fields)
            {
                RelationField relationField = field as RelationField;
                // Self-relations are skipped. A field becomes a parent link only if the related
                // table is in the collection, is found in sourceTable.Tables, and has a non-single
                // relation field named by RelatedField.
                if (relationField != null && sourceTable.Id != relationField.RelatedTable.Id)
                {
                    var parentTable = tables.Lookup(relationField.RelatedTable.Id);
                    if (parentTable != null)
                    {
                        var ptable = sourceTable.Tables.Lookup(parentTable.Id);
                        if (ptable != null)
                        {
                            var parentField = ptable.Fields.Lookup(relationField.RelatedField) as RelationField;
                            if (parentField != null && !parentField.IsSingle)
                            {
                                var synchronizationParentField = new SynchronizationParentField();
                                synchronizationParentField.Load(relationField);

                                var parent = new SynchronizationParent(This, parentTable, synchronizationParentField);
                                // New parents start active; ApplyParentSettingsFromSourceElement
                                // later deactivates them all and reactivates only the listed ones.
                                parent.IsActive = true;

                                parents.Insert(parent);

                            }
                        }
                    }
                }
            }

            // Replaces any earlier parent collection instead of merging into it.
            This.Parents = parents;
        }
    }
}
