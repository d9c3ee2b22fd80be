/*
 * Holds the database's tables, built from the "table" elements of the database structure;
 * LoadTable skips elements whose idtable is 1000 or less. Every Add overload follows one pattern:
 * check the input, construct a Table, put it into Items, and only then set its name, order or
 * merged values. On any exception the half-built table is passed to Delete and the error is
 * rethrown wrapped in AddTableException. ApplyTemplate resolves a template to an existing table or
 * a new one and reports which through its out flag. ApplyTemplates uses that flag to delete only
 * the tables it created when a later template fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Nordalix.Database;
using Nordalix.Database.Administration.Core;
using Nordalix.Database.Administration.Core.Templates;
using Nordalix.Database.Administration.Core.Utils;
using Nordalix.Database.Administration.Simple;

namespace Nordalix.Database.Administration.Full
{
    /// <summary>
    /// Collection of tables in a database.
    /// </summary>
    /// <seealso cref="Table"/>
    public class TableCollection :
        AttributedItemCollection<Table>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TableCollection"/> class.
        /// </summary>
        /// <param name="database">
        /// The database that the collection is associated with.
        /// </param>
        internal TableCollection(Database database)
            : base(database)
        {
            Table table;

            foreach (XElement element in this.Database.DatabaseStructure.Elements("table"))
            {
                table = this.LoadTable(element);

                // LoadTable returns null for the ids it skips, so only real Table instances reach
                // Items. Elements are read in document order, so Items keeps the order the
                // structure lists them in.
                if (table != null)
                {
                    this.Items.Add(table);
                }
            }
        }

        #region Properties

        /// <summary>
        ///  All fields in all tables
        /// </summary>
        public Field[] Fields
        {
            get
            {
                // Builds a new array on every read by concatenating each table's fields, table by
                // table in collection order. Changes to the returned array never reach the tables,
                // and an empty collection yields an empty array.
                List<Field> fields = new List<Field>();
                this.Items.ForEach(delegate(Table t)
                {
                    fields.AddRange(t.Fields.ToArray());
                });

                return fields.ToArray();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Adds a new <see cref="Table"/> to the collection.
        /// </summary>
        /// <returns>
        /// The newly added <see cref="Table"/>.
        /// </returns>
        internal Table Add()
        {
            Table table = null;

            try
            {
                // Produces a table with no name. The other Add overloads repeat this sequence:
                // construct, add to Items, then assign values.
                table = new Table(this.Database, this);
                this.Items.Add(table);

                // Count is read after the add, so it already includes the new table. With three
                // tables present, the new one gets TableOrder 4.
                table.TableOrder = this.Count;
            }
            catch (Exception ex)
            {
                // Only a table that got past its constructor is passed to Delete. When the Table
                // constructor itself throws, table is still null and only the wrapped exception is
                // thrown. The other Add overloads handle failures the same way.
                if (table != null)
                {
                    table.Delete();
                }

                throw new AddTableException(ex);
            }

            return table;
        }

        /// <summary>
        /// Adds a new table to the collection.
        /// </summary>
        /// <param name="name">
        /// Name of the new table.
        /// </param>
        /// <returns>
        /// The newly added <see cref="Table"/>.
        /// </returns>
        public Table Add(string name)
        {
            // Null, empty and whitespace-only names are rejected before anything is created.
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentRequiredException("name");
            }

            // Abort if a table with the same name already exists.
            if (this.Lookup(name) != null)
            {
                // Lookup compares names ignoring case and then falls back to display names. A name
                // that differs only in case from an existing table is therefore refused.
                throw new TableNameAlreadyExistsException(name);
            }

            Table table = null;

            try
            {
                table = new Table(this.Database, this);
                // The table joins Items before its Name is assigned. The duplicate check above ran
                // while it was absent, so the new table cannot match itself.
                this.Items.Add(table);

                table.Name = name;
                table.TableOrder = this.Items.Count;

                // Logged only after the name and order are set, so a logged table always carries
                // the requested name.
                TableCollection._log.InfoFormat(
                    "Added table. [name={0}]",
                    name);
            }
            catch (Exception ex)
            {
                if (table != null)
                {
                    table.Delete();
                }

                throw new AddTableException(name, ex);
            }

            return table;
        }

        /// <summary>
        /// Adds a new <see cref="Table"/> by merging values from a
        /// <see cref="Nordalix.Database.Administration.Simple.Table"/>.
        /// </summary>
        /// <param name="simpleTable">
        /// <see cref="Nordalix.Database.Administration.Simple.Table"/> containing the new values.
        /// </param>
        /// <returns>
        /// The newly added <see cref="Table"/>.
        /// </returns>
        internal Table Add(Nordalix.Database.Administration.Simple.Table simpleTable)
        {
            #region Verify arguments.

            // Only a simple table in the New state whose id is not yet present is accepted. All
            // checks run before construction, so a rejected call leaves the collection untouched.
            if (simpleTable == null)
            {
                throw new ArgumentRequiredException("simpleTable");
            }

            if (simpleTable.State != ItemState.New)
            {
                throw new ItemStateException(
                    "table", simpleTable.Id, simpleTable.State, ItemState.New);
            }

            if (this.Lookup(simpleTable.Id) != null)
            {
                throw new ItemAlreadyAddedException("table", simpleTable.Id);
            }

            // Abort if a table with the same name already exists.
            if (!string.IsNullOrWhiteSpace(simpleTable.Name) &&
                this.Lookup(simpleTable.Name) != null)
            {
                // The name check is skipped when the simple table's name is blank, so such a table
                // is created without a name comparison.
                throw new TableNameAlreadyExistsException(simpleTable.Name);
            }

            #endregion

            Table table = null;

            try
            {
                // The simple table's Id is passed to the constructor, so the full table keeps the
                // identity the simple copy carried.
                table = new Table(this.Database, this, simpleTable.Id);
                this.Items.Add(table);

                // As in the other overloads, TableOrder comes from the count taken after the table
                // joined Items.
                table.TableOrder = this.Items.Count;

                table.Merge(simpleTable);

                // Field templates are applied only when the simple table's Template is a
                // TableTemplate with at least one field template; any other template type becomes
                // null through the as-cast and is ignored. Merge has already run, so the
                // template's fields are applied to a table that holds the merged values.
                TableTemplate template = simpleTable.Template as TableTemplate;
                if (template != null
                    && template.FieldTemplates.Count() > 0)
                {
                    table.Fields.ApplyTemplates(template.FieldTemplates, false);
                }

                TableCollection._log.InfoFormat(
                    "Added table. [name={0}]",
                    table.Name);
            }
            catch (Exception ex)
            {
                if (table != null)
                {
                    table.Delete();
                }

                throw new AddTableException(ex);
            }

            return table;
        }

        /// <summary>
        /// Adds a new <see cref="Table"/> to the collection by specifying an XML template
        /// that the table will be created from.
        /// </summary>
        /// <param name="template">
        /// XML template containing table specifications.
        /// </param>
        /// <returns>
        /// The newly added <see cref="Table"/>.
        /// </returns>
        public Table Add(TableTemplate template)
        {
            if (template == null)
            {
                throw new ArgumentRequiredException("template");
            }

            // Abort if a table with the same name already exists.
            string tableName = template.GetAttribute(
                "name", string.Empty);
            // The duplicate check uses the template's "name" attribute, which defaults to empty. A
            // template without a name skips the check and goes straight to creation.
            if (!string.IsNullOrWhiteSpace(tableName) &&
                this.Lookup(tableName) != null)
            {
                throw new TableNameAlreadyExistsException(tableName);
            }

            Table table = null;

            try
            {
                table = new Table(this.Database, this);
                this.Items.Add(table);

                table.TableOrder = this.Items.Count;

                // The table is created blank, added and ordered, and only then receives its values
                // from ApplyTemplate. A failing template therefore still leaves a table for the
                // catch block to delete.
                table.ApplyTemplate(template);

                // The log records the template's name rather than the table's name.
                TableCollection._log.InfoFormat(
                    "Added templated table. [template={0}]",
                    template.Name);
            }
            catch (Exception ex)
            {
                if (table != null)
                {
                    table.Delete();
                }

                throw new AddTableException(ex);
            }

            return table;
        }

        /// <summary>
        /// Applies values from a <see cref="TableTemplate"/> to a table in the collection.
        /// </summary>
        /// <remarks>
        /// <para>
        /// If the collection already contains a table that exists as a child
        /// node to the supplied <paramref name="template"/> then the existing table
        /// will be updated with values from the template. If the collection doesn't
        /// already contain such a table then a new table will be created using the template.
        /// </para>
        /// <para>
        /// Tables are identified by names and therefore it's impossible to update a table's name.
        /// If no existing table can be identified from a template then a new table will
        /// be created from the template.
        /// </para>
        /// </remarks>
        /// <param name="template">
        /// Template containing specifications for a table.
        /// </param>
        /// <returns>
        /// An existing <see cref="Table"/> that was updated with values from the
        /// <paramref name="template"/>, or a new <see cref="Table"/> that was created
        /// from the <paramref name="template"/> itself.
        /// </returns>
        public Table ApplyTemplate(TableTemplate template)
        {
            // The creation flag is discarded. Callers that must undo created tables use the
            // protected overload, as ApplyTemplates does.
            bool tableCreated = false;
            return this.ApplyTemplate(template, out tableCreated);
        }

        /// <summary>
        /// Applies values from a <see cref="TableTemplate"/> to a table in the collection.
        /// </summary>
        /// <remarks>
        /// <para>
        /// If the collection already contains a table that exists as a child
        /// node to the supplied <paramref name="template"/> then the existing table
        /// will be updated with values from the template. If the collection doesn't
        /// already contain such a table then a new table will be created using the template.
        /// </para>
        /// <para>
        /// Tables are identified by names and therefore it's impossible to update a table's name.
        /// If no existing table can be identified from a template then a new table will
        /// be created from the template.
        /// </para>
        /// </remarks>
        /// <param name="template">
        /// Template containing specifications for a table.
        /// </param>
        /// <param name="tableCreated">
        /// Value indicating whether or not the table was created.
        /// </param>
        /// <returns>
        /// An existing <see cref="Table"/> that was updated with values from the
        /// <paramref name="template"/>, or a new <see cref="Table"/> that was created
        /// from the <paramref name="template"/> itself.
        /// </returns>
        protected Table ApplyTemplate(TableTemplate template, out bool tableCreated)
        {
            if (template == null)
            {
                throw new ArgumentRequiredException("template");
            }

            // The out flag is cleared first, so every early return reports an existing table.
            tableCreated = false;
            Table table = null;

            // See if we already have a table matching the template.
            table = this.Lookup(template);
            // A table matched by the Lookup overload that takes the template object itself is
            // updated in place with the template before it is returned.
            if (table != null)
            {
                table.ApplyTemplate(template);
                return table;
            }

            // Check if we have a table name specified in the template, commonly used to identify tables
            // from different systems
            if (!string.IsNullOrWhiteSpace(
                    template.GetAttribute("name", string.Empty)))
            {
                // A table matched by the template's name attribute is updated in place with the
                // template. The name serves only to find the table, so a table's name is never
                // changed this way.
                table = this.Lookup(
                    template.GetAttribute("name", string.Empty));
                if (table != null)
                {
                    table.ApplyTemplate(template);
                    return table;
                }
            }

            // No existing table found - create a new one.
            tableCreated = true;
            // Creation goes through Add(TableTemplate), which repeats the name check and deletes
            // its own table on failure. A caller therefore receives tableCreated as true only when
            // the call returns a newly created table.
            table = this.Add(template);
            return table;
        }

        /// <summary>
        /// Applies values from a collection of <see cref="TableTemplate"/> objects to tables
        /// in the collection.
        /// </summary>
        /// <remarks>
        /// <para>
        /// The method will attempt to apply all templates. If errors occur the operation will
        /// be aborted and an exception will be thrown. If the operation is aborted all tables
        /// that were created during its execution will be deleted.
        /// </para>
        /// </remarks>
        /// <param name="templates">
        /// <see cref="TableTemplate"/> objects containing specifications for tables.
        /// </param>
        /// <returns>
        /// An array of new and existing <see cref="Table"/> objects that were updated with values
        /// from the templates.
        /// </returns>
        public Table[] ApplyTemplates(TableTemplate[] templates)
        {
            if (templates == null)
            {
                throw new ArgumentRequiredException("templates");
            }

            // tables collects every result in template order, including existing tables.
            // createdTables holds only the new ones, so a rollback never touches a table that
            // existed before the call.
            List<Table> tables = new List<Table>();
            List<Table> createdTables = new List<Table>();

            try
            {
                bool tableCreated;
                Table table;

                foreach (TableTemplate template in templates)
                {
                    tableCreated = false;
                    // Example: with templates A, which matches an existing table, and B, which
                    // matches nothing, tables ends as [A's table, B's new table] and createdTables
                    // as [B's new table].
                    table = this.ApplyTemplate(template, out tableCreated);

                    tables.Add(table);
                    if (tableCreated)
                    {
                        createdTables.Add(table);
                    }
                }
            }
            catch (Exception)
            {
                // On any failure, including a null entry in the array, the tables created by
                // earlier templates are passed to Delete. Existing tables already updated by
                // ApplyTemplate keep their changes, and the original exception is rethrown
                // unchanged.
                foreach (Table table in createdTables)
                {
                    table.Delete();
                }

                throw;
            }

            return tables.ToArray();
        }

        /// <summary>
        /// Creates a new <see cref="Table"/> instance by parsing an XML element.
        /// </summary>
        /// <param name="element">
        /// The XML element to parse.
        /// </param>
        /// <returns>
        /// A <see cref="Table"/> instance.
        /// </returns>
        private Table LoadTable(XElement element)
        {
            // The idtable attribute defaults to 0 when it is absent, so elements without it are
            // skipped as well. Only ids above 1000 become Table instances.
            if (element.GetAttributeValueInt("idtable", 0) > 1000)
            {
                // Create table.
                return new Table(this.Database, this, element);
            }

            // id <= 1000 indicates table is a Lime table.
            return null;
        }

        /// <summary>
        /// Returns the table with the specfied name.
        /// </summary>
        /// <param name="key">
        /// Name of the table to find.
        /// </param>
        /// <returns>
        /// The <see cref="Table"/> with the specified name.
        /// </returns>
        public override Table Lookup(string key)
        {
            // The case-insensitive exact name match is tried first. SingleOrDefault throws
            // InvalidOperationException when more than one item matches. Two tables whose names
            // differ only in case make the lookup throw instead of returning one of them.
            Table item = this.Items.SingleOrDefault(t =>
                string.Compare(t.Name, key, true) == 0);

            if (item == null)
            {
                // A key is tried against each table's DisplayName through ContainsString only when
                // no name matched. Here too, more than one match throws.
                item = this.Items.SingleOrDefault(t =>
                    t.DisplayName.ContainsString(key));
            }

            return item;
        }

        /// <summary>
        /// Returns the field specified by ID from table collection.
        /// </summary>
        /// <param name="id">
        /// Id of the field.
        /// </param>
        /// <returns>
        /// The correct <see cref="Field"/> or null if field was not found.
        /// </returns>
        public Field LookupField(int id)
        {
            Field field = null;

            // Tables are searched in collection order, and the first table whose field collection
            // returns a field for the id wins. An id found in no table, or an empty collection,
            // leaves field null.
            foreach (Table table in this)
            {
                field = table.Fields.Lookup(id);

                if (field != null)
                {
                    break;
                }
            }

            return field;
        }

        /// <summary>
        /// Parses a <see cref="Table"/> from an XML element.
        /// </summary>
        /// <param name="element">
        /// The <see cref="System.Xml.Linq.XElement"/> to parse.
        /// </param>
        /// <returns>
        /// A <see cref="Table"/>.
        /// </returns>
        protected override Table ProvideItemFromElement(XElement element)
        {
            // Is there an existing value?
            Table table = this.Lookup(element.GetAttributeValueInt("idtable", 0));

            // An existing table with the element's idtable is refreshed in place, so references to
            // it held elsewhere stay valid. Otherwise LoadTable builds a new table, which may be
            // null for ids of 1000 or less.
            if (table != null)
            {
                table.Refresh(element);
            }
            else
            {
                // No existing table with the given id.
                table = this.LoadTable(element);
            }

            return table;
        }

        /// <summary>
        /// Refreshes the collection by updating its data from the database.
        /// </summary>
        public override void Refresh()
        {
            // Hands the current table elements of the database structure to the base Refresh
            // overload.
            this.Refresh(this.Database.DatabaseStructure.Elements("table"));
        }

        /// <summary>
        /// Gets a <see cref="SimpleItemCollection{T}"/> versions of the collection.
        /// </summary>
        /// <returns>
        /// A <see cref="SimpleItemCollection{T}"/> version of the collection.
        /// </returns>
        internal SimpleItemCollection<Nordalix.Database.Administration.Simple.Table> ToSimple()
        {
            SimpleItemCollection<Nordalix.Database.Administration.Simple.Table> collection =
                new SimpleItemCollection<Nordalix.Database.Administration.Simple.Table>();

            // Iterates a snapshot from ToArray and converts each table with its own ToSimple. The
            // as-cast leaves a null entry if ToSimple returns another type.
            foreach (Table table in this.ToArray())
            {
                collection.Add(table.ToSimple() as Nordalix.Database.Administration.Simple.Table);
            }

            return collection;
        }
        #endregion
    }
}
