/*
 * Holds descriptive-text categories loaded from every "category" element of the database structure
 * and finds locale strings across them. Categories are added with a given id, from a New simple
 * category, or blank. Each one is placed in Items before merging, and on failure it is passed to
 * Delete and AddItemException is thrown. LookupString searches one category or all of them for a
 * locale string. RequestNew hands out a detached simple category whose New state makes it
 * acceptable to Add(simpleCategory).
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Nordalix.Database;
using Nordalix.Database.Administration.Core;
using Nordalix.Database.Administration.Core.Meta;
using Nordalix.Database.Administration.Core.Templates;
using Nordalix.Database.Administration.Core.Utils;

namespace Nordalix.Database.Administration.Full
{
    /// <summary>
    /// Categories are used to organize and provide off descriptive texts for help texts, table names,
    /// field names etc in Lime.
    /// </summary>
    /// <remarks>
    /// Category metadata ar used when such a description is needed except programmatically. Examples
    /// include help text rendering, field title translation, enumeration valuelists etc.
    /// </remarks>
    /// <example>Get all translations for the table with id = 36 and locale en-US.
    /// <code>
    /// Category category;
    /// Nordalix.Database.Administration.Core.LocaleString[] translations;
    /// 
    /// category = this.Database.Categories.Lookup(36);
    /// translations = category.LocaleStrings.FindAll("en-US");
    /// </code>
    /// </example>
    /// <example>Get the translation for the table with id = 36 that matches the culture
    /// <code>
    /// Category category;
    /// Nordalix.Database.Administration.Core.LocaleString translation;
    /// 
    /// category = this.Database.Categories.Lookup(36);
    /// translation = category.LocaleStrings.Lookup(System.Globalization.CultureInfo.CurrentUICulture);
    /// </code>
    /// </example>
    public class CategoryCollection :
        AttributedItemCollection<Category>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CategoryCollection"/> class.
        /// </summary>
        /// <param name="database">
        /// The database that the collection is associated with.
        /// </param>
        internal CategoryCollection(Database database)
            : base(database)
        {
            // This check runs only after the base constructor has received the same argument. It
            // guards the DatabaseStructure read below.
            if (database == null)
            {
                throw new ArgumentException("database must be specified.");
            }

            this.Items.AddRange(
                database.DatabaseStructure.Elements("category").Select(
                    i => new Category(database, this, i)));
        }

        /// <summary>
        /// Creates a category with the given id and no further values, placed in Items like the
        /// other overloads.
        /// </summary>
        internal Category Add(int idcatergory)
        {
            Category category = null;

            try
            {
                category = new Category(this.Database, this, idcatergory);
                this.Items.Add(category);
            }
            catch (Exception ex)
            {
                if (category != null)
                {
                    category.Delete();
                }

                throw new AddItemException("category", ex);
            }

            return category;
        }
        #region Methods

        public Category Add(Nordalix.Database.Administration.Simple.Category simpleCategory)
        {

            if (simpleCategory == null)
            {
                throw new ArgumentRequiredException("simpleCategory");
            }

            // Only New simple categories with an id not yet present are accepted. Names are not
            // compared here.
            if (simpleCategory.State != ItemState.New)
            {
                throw new ItemStateException(
                    "category", simpleCategory.Id, simpleCategory.State, ItemState.New);
            }

            if (this.Lookup(simpleCategory.Id) != null)
            {
                throw new ItemAlreadyAddedException("category", simpleCategory.Id);
            }

            Category category = null;
            try
            {
                category = new Category(this.Database, this, simpleCategory.Id);
                this.Items.Add(category);

                // Merge runs after the category is in Items, so a failing merge leaves it for
                // Delete in the catch block.
                category.Merge(simpleCategory);

                CategoryCollection._log.Info("Added category");
            }
            catch (Exception ex)
            {
                if (category != null)
                {
                    category.Delete();
                }

                throw new AddItemException("category", ex);
            }

            return category;
        }

        /// <summary>
        /// Adds a new <see cref="Category"/> to the collection.
        /// </summary>
        /// <returns>
        /// The newly added <see cref="Category"/>.
        /// </returns>
        public Category Add()
        {
            Category category = null;

            try
            {
                category = new Category(this.Database, this);

                // Newly created instances need to be added to the collection.
                this.Items.Add(category);
                CategoryCollection._log.Info("Added category");
            }
            catch (Exception ex)
            {
                if (category != null)
                {
                    category.Delete();
                }

                throw new AddItemException("category", ex);
            }

            return category;
        }
        /// <summary>
        /// Returns null for a null key or for one whose ToString is blank. A LocaleString key that
        /// has a category is looked up only in that category. Any other key, or a LocaleString
        /// without a category, is tried against each category in collection order, and the first
        /// hit is returned. For example, a key matched in the second and fifth categories returns
        /// the match from the second.
        /// </summary>
        public LocaleString LookupString(object key)
        {
            //If the key is a localestring then the category must be the same, since two locale strings
            //are never the same unless they belong to the same category.
            if (key != null && !string.IsNullOrWhiteSpace(key.ToString()))
            {
                if (key is LocaleString)
                {
                    LocaleString locString = key as LocaleString;
                    if (locString.Category != null)
                    {
                        return locString.Category.LocaleStrings.Lookup(key);
                    }
                }

                //It is not a localestring or there is no category, search for it in all categories.
                foreach (Category item in this)
                {
                    LocaleString localeStringForCategory = item.LocaleStrings.Lookup(key);
                    if (localeStringForCategory != null)
                        return localeStringForCategory;
                }
            }
            return null;
        }


        /// <summary>
        /// Parses a <see cref="Category"/> from an XML element.
        /// </summary>
        /// <param name="element">
        /// The <see cref="System.Xml.Linq.XElement"/> to parse.
        /// </param>
        /// <returns>
        /// A <see cref="Category"/>.
        /// </returns>
        protected override Category ProvideItemFromElement(XElement element)
        {
            // Is there an existing and valid value?
            Category category = this.Lookup(element.GetAttributeValueInt("idcategory", 0));
            // The id comes from the idcategory attribute, or 0 when it is missing. A matching
            // category is refreshed in place; otherwise a new one is built from the element.
            if (category != null)
            {
                category.Refresh(element);
            }
            else
            {
                // No existing value.
                category = new Category(this.Database, this, element);
            }

            return category;
        }

        /// <summary>
        /// Refreshes the collection by updating its data from the database.
        /// </summary>
        public override void Refresh()
        {
            this.Refresh(this.Database.DatabaseStructure.Elements("category"));
        }

        /// <summary>
        /// Creates a new <see cref="Category"/> that has been added to the collection.
        /// The Category is then wrapped in a <see cref="Nordalix.Database.Administration.Simple.Category"/>
        /// and returns.
        /// </summary>
        /// <returns>
        /// A <see cref="Category"/> for which the <see cref="Category.State"/> are
        /// <see cref="ItemState.New"/> until it's commited.
        /// </returns>
        public Nordalix.Database.Administration.Simple.Category RequestNew()
        {
            Category category = null;
            Nordalix.Database.Administration.Simple.Category simpleCategory = null;
            try
            {
                // The Category is built only to produce a simple copy and is never placed in
                // Items.
                category = new Category(this.Database, this);
                simpleCategory = category.ToSimple() as Nordalix.Database.Administration.Simple.Category;
                // The state is forced to New so that Add(simpleCategory), which accepts only New
                // items, will take the copy.
                simpleCategory.State = ItemState.New;
            }
            finally
            {
                // If the Category is "only used" in the simpleCategory, it should be deleted
                if (category != null)
                {
                    // Runs on success as well as on failure. The full Category is always passed to
                    // Delete, and only the simple copy is returned.
                    category.Delete();
                }
            }

            return simpleCategory;
        }
        #endregion
    }
}
