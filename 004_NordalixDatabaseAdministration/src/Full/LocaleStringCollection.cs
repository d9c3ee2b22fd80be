/*
 * Holds the locale strings of one category, built from the <string> children of a category XML
 * element, and creates, looks up and refreshes them. Each Add overload constructs a LocaleString,
 * sets idcategory to the owning category's id and appends it to Items. On any failure, the
 * half-built string is deleted and the error is wrapped in AddItemException. ApplyTemplate and
 * ApplyTemplates reuse a string found by looking up the template and add one only when none
 * exists. RequestNew and ConstructNewSimpleStrings add strings only long enough to take simple
 * copies, then delete them again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Nordalix.Database.Administration.Core;
using Nordalix.Database.Administration.Core.Templates;
using Nordalix.Database.Administration.Core.Utils;
using Nordalix.Database.Administration.Simple;
using SimpleLocaleString = Nordalix.Database.Administration.Simple.LocaleString;

namespace Nordalix.Database.Administration.Full
{
    public class LocaleStringCollection : AttributedItemCollection<LocaleString>
	{
		public LocaleStringCollection(Database database, Category category)
			: base(database)
		{
			if (category == null)
			{
				throw new ArgumentException("category must be specified.");
			}

			this.Category = category;
		}

		internal LocaleStringCollection(Database database, Category category, XElement parentElement)
			: base(database)
		{
			if (category == null)
			{
				throw new ArgumentException("categories must be specified.");
			}

			if (parentElement == null)
			{
				throw new ArgumentException("parentElement must be specified.");
			}

			this.Category = category;
			this.ParentElement = parentElement;

			// Every <string> child becomes a LocaleString owned by this collection, and other
			// child elements are ignored. ParentElement is kept so that Refresh can read the same
			// children again later.
			this.Items.AddRange(parentElement.Elements("string").Select(s => new LocaleString(database, this, s)));
		}

		public Category Category { get; private set; }

		private XElement ParentElement { get; set; }

		/// <summary>
		/// Brings an incoming simple string into the collection under its own Id. It must be in the
		/// New state and its Id must not be present yet; otherwise the method throws before
		/// anything is created. The template, if any, is applied before Merge, so the simple
		/// string's values are written after the template's.
		/// </summary>
		internal LocaleString Add(SimpleLocaleString simpleLocaleString)
		{
			if (simpleLocaleString == null)
			{
				throw new ArgumentRequiredException("simpleLocaleString");
			}

			if (simpleLocaleString.State != ItemState.New)
			{
				throw new ItemStateException("string", simpleLocaleString.Id, simpleLocaleString.State, ItemState.New);
			}

			if (this.Lookup(simpleLocaleString.Id) != null)
			{
				throw new ItemAlreadyAddedException("string", simpleLocaleString.Id);
			}

			LocaleString result = null;
			try
			{
				result = new LocaleString(this.Database, this, simpleLocaleString.Id);
				result.SetAttribute("idcategory", this.Category.Id, false);
				// The string joins Items before the template and merge run. If either of them
				// throws, the catch calls Delete on the string and wraps the error.
				this.Items.Add(result);

				// if we have template..
				if (simpleLocaleString.Template != null)
				{
					result.ApplyTemplate(simpleLocaleString.Template);
				}

				result.Merge(simpleLocaleString);
			}
			catch (Exception ex)
			{
				if (result != null)
				{
					result.Delete();
				}

				throw new AddItemException("string", ex);
			}

			return result;
		}

		public LocaleString Add()
		{
			LocaleString result = null;
			try
			{
				result = new LocaleString(this.Database, this);
				result.SetAttribute("idcategory", this.Category.Id, false);
				this.Items.Add(result);
			}
			catch (Exception ex)
			{
				if (result != null)
				{
					result.Delete();
				}

				throw new AddItemException("string", ex);
			}

			return result;
		}

        /// <summary>
        /// Same steps as Add(), with the template applied after the string has joined Items.
        /// </summary>
        public LocaleString Add(StringTemplate template)
		{
			if (template == null)
			{
				throw new ArgumentRequiredException("template");
			}

			LocaleString result = null;
			try
			{
				result = new LocaleString(this.Database, this);
				result.SetAttribute("idcategory", this.Category.Id, false);
				this.Items.Add(result);
				result.ApplyTemplate(template);
			}
			catch (Exception ex)
			{
				if (result != null)
				{
					result.Delete();
				}

				throw new AddItemException("string", ex);
			}

			return result;
		}

		/// <summary>
		/// Apply the template. This means:
		/// check for existing string, if exist, overwrite with template,
		/// else add string and apply template.
		/// </summary>
		/// <returns>the string created/updated by the template.</returns>
		public LocaleString ApplyTemplate(StringTemplate template)
		{
			bool stringCreated = false;
            return this.ApplyTemplate(template, out stringCreated);
		}

        /// <summary>
        /// Lookup receives the template as a Template key. A match is returned as found, with
        /// stringCreated left false; only when nothing matches is a new string added through
        /// Add(template).
        /// </summary>
        protected LocaleString ApplyTemplate(StringTemplate template, out bool stringCreated)
		{
			if (template == null)
			{
				throw new ArgumentRequiredException("template");
			}

			stringCreated = false;

			// first lookup
			LocaleString result = null;

			result = this.Lookup((Template)template);

			if (result != null)
			{
				return result;
			}

			stringCreated = true;
			result = this.Add(template);

			return result;
		}

		// apply and check added...
        public LocaleString[] ApplyTemplates(StringTemplate[] templates)
		{
			if (templates == null)
			{
				throw new ArgumentRequiredException("templates");
			}

			var result = new List<LocaleString>();
			var addedStrings = new List<LocaleString>();

			try
			{
                foreach (StringTemplate template in templates)
				{
					// apply and check if we have added this...
					bool stringCreated = false;
					// stringCreated separates reused strings from new ones, so the rollback in the
					// catch deletes only the strings this call added and leaves reused ones alone.
					LocaleString locale = ApplyTemplate(template, out stringCreated);

					result.Add(locale);

					if (stringCreated == true)
					{
						addedStrings.Add(locale);
					}
				}
			}
			catch (Exception)
			{
				// the string to undo are in the addedStrings array...
				foreach (LocaleString locale in addedStrings)
				{
					locale.Delete();
				}

				throw; // rethrow..
			}

			return result.ToArray();
		}

		public List<SimpleLocaleString> ConstructNewSimpleStrings(int idcategory, int count)
		{
			var result = new List<SimpleLocaleString>();

			// The temporary add-and-delete cycle runs under _itemsLock.
			lock (_itemsLock)
			{
				var strings = new List<LocaleString>();
				try
				{
					// add strings to our collection...
					for (int i = 0; i < count; i++)
					{
						strings.Add(this.Add());
					}

					// build...
					result.AddRange(strings.Select(s => s.ToSimple() as SimpleLocaleString));
				}
				finally
				{
					// The finally block deletes every temporary string whether or not the
					// conversion succeeded, so only the simple copies come back. For example, a
					// count of 3 adds three strings, converts them, then deletes all three.
					foreach (LocaleString str in strings)
					{
						str.Delete();
					}
				}
			}

			return result;
		}

		/// <summary>
		/// A SystemLocaleString key is resolved by its Id. Any other non-null key goes to the base
		/// lookup, and a null key returns null.
		/// </summary>
		public override LocaleString Lookup(object key)
		{
			if (key != null)
			{
				if (key is SystemLocaleString)
				{
					return this.Lookup((key as SystemLocaleString).Id);
				}

				return base.Lookup(key);
			}

			return null;
		}

		/// <summary>
		/// During a refresh, an element whose idstring matches an existing string refreshes that
		/// same object in place; otherwise a new LocaleString is built. A missing idstring reads as
		/// 0.
		/// </summary>
		protected override LocaleString ProvideItemFromElement(XElement element)
		{
			var result = this.Lookup(element.GetAttributeValueInt("idstring", 0));
			if (result != null)
			{
				result.Refresh(element);
			}
			else
			{
				result = new LocaleString(this.Database, this, element);
			}

			return result;
		}

		/// <summary>
		/// Without a parent element there is nothing to read, so all items are cleared.
		/// </summary>
		public override void Refresh()
		{
			if (this.ParentElement != null)
			{
				base.Refresh(this.ParentElement.Elements("string"));
			}
			else
			{
                this.Items.Clear();
			}
		}

		internal void Refresh(XElement parentElement)
		{
			if (parentElement == null)
			{
				throw new ArgumentException("parentElement must be specified.");
			}

			this.ParentElement = parentElement;
			this.Refresh();
		}

		/// <summary>
		/// Produces a simple copy of a freshly added string, marks it New, then deletes the real
		/// string. Because of the New state, the copy can later come back through
		/// Add(SimpleLocaleString), which requires that state.
		/// </summary>
		internal SimpleLocaleString RequestNew()
		{
			LocaleString locale = null;
			SimpleLocaleString result = null;

			try
			{
				locale = this.Add();
				result = locale.ToSimple() as SimpleLocaleString;
				result.State = ItemState.New;
			}
			finally
			{
				if (locale != null)
				{
					locale.Delete();
				}
			}

			return result;
		}

		/// <summary>
		/// Converts each string to its simple form and places it in a new collection.
		/// </summary>
		internal SimpleItemCollection<SimpleLocaleString> ToSimple()
		{
			var simpleLocalesCollection = new SimpleItemCollection<SimpleLocaleString>();
			foreach (LocaleString stringDef in this.ToArray())
			{
				simpleLocalesCollection.Add(stringDef.ToSimple() as SimpleLocaleString);
			}

			return simpleLocalesCollection;
		}
	}
}
