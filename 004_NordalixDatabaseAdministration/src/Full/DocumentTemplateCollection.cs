/*
 * Keeps the document template files, file type 113. CreateItem wraps an existing file element as a
 * template, Add creates and appends an empty template and logs it, and Lookup finds a template by
 * its "name" attribute.
 */
using System.Linq;
using System.Xml.Linq;
using Nordalix.Database.Administration.Core;
using Nordalix.Database.Administration.Core.Meta;
using simple = Nordalix.Database.Administration.Simple;

namespace Nordalix.Database.Administration.Full
{
    /// <summary>
    /// Document template file collection
    /// </summary>
    public class DocumentTemplateCollection : FileCollection<DocumentTemplate>
    {
        internal DocumentTemplateCollection(Database database)
            : base(database)
        {
        }

        protected override int FileTypeId
        {
            get
            {
                return 113;
            }
        }

        /// <summary>
        /// Creates a new instance of DocumentTemplate.
        /// </summary>
        /// <returns></returns>
        public DocumentTemplate Add()
        {
            // The new template is owned by this collection. Its name is not checked against
            // existing templates.
            var returnValue = new DocumentTemplate(this.Database, this);
            this.Items.Add(returnValue);

            _log.Info("Added document template.");

            return returnValue;
        }

        protected override DocumentTemplate CreateItem(XElement element)
        {
            return new DocumentTemplate(this.Database, this, element);
        }

        /// <summary>
        /// Finds the first item which has the supplied key.
        /// </summary>
        /// <param name="key">The key to search with.</param>
        /// <returns>The document template if found, otherwise NULL.</returns>
        public override DocumentTemplate Lookup(string key)
        {
            // Matches ignoring case and returns the earliest template when names repeat, or null
            // when none matches.
            return Items.FirstOrDefault(f => string.Compare(f.GetAttribute("name"), key, true) == 0);
        }
    }
}
