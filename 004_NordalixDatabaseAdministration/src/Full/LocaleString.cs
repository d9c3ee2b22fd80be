namespace Nordalix.Database.Administration.Full
{
	using System;
	using System.Linq;
	using System.Collections.Generic;
	using System.Xml.Linq;

	using Nordalix.Database.Administration.Core;
	using Nordalix.Database.Administration.Core.Utils;
	using Nordalix.Database.Administration.Full.Interfaces;

	using Language = Nordalix.Database.Administration.Core.Language;
	using Template = Nordalix.Database.Administration.Core.Templates.StringTemplate;

	/// <summary>
	/// Represents a localized string.
	/// </summary>
	public class LocaleString : AttributedItem, ILocaleString, ISimpleConverter
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="LocaleString"/> class.
		/// </summary>
		/// <param name="database">The parent database.</param>
		/// <param name="localeStrings">The parent collection of localized strings.</param>
		internal LocaleString(Database database, LocaleStringCollection localeStrings)
			: this(database, localeStrings, IdProvider.GetNextId())
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="LocaleString"/> class.
		/// </summary>
		/// <param name="database">The parent database.</param>
		/// <param name="localeStrings">The parent collection of localized strings.</param>
		/// <param name="idnew">The id to assign to the new item.</param>
		internal LocaleString(Database database, LocaleStringCollection localeStrings, int idnew)
			: base(database, localeStrings)
		{
			if (localeStrings == null)
			{
				throw new ArgumentException("localeStrings must be specified.");
			}

			#region New item

			this.LocaleStrings = localeStrings;
			this.Id = idnew;
			this.State = ItemState.New;

			#endregion
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="LocaleString"/> class.
		/// </summary>
		/// <param name="database">The parent database.</param>
		/// <param name="localeStrings">The parent collection of localized strings.</param>
		/// <param name="element">The string XML element.</param>
		internal LocaleString(Database database, LocaleStringCollection localeStrings, XElement element)
			: base(database, localeStrings)
		{
			if (localeStrings == null)
			{
				throw new ArgumentException("localeStrings must be specified.");
			}

			if (element == null)
			{
				throw new ArgumentException("element must be specified.");
			}

			#region Existing item

			this.LocaleStrings = localeStrings;
			this.OwnerElement = element;

			this.Id = element.GetAttributeValueInt("idstring");
			this.State = ItemState.Undefined;

			#endregion
		}

		/// <summary>
		/// Gets the parent category of the localized string.
		/// </summary>
		/// <value>The parent category.</value>
		public Category Category
		{
			get
			{
				return this.LocaleStrings.Category;
			}
		}

		/// <summary>
		/// Gets the id of the parent category.
		/// </summary>
		/// <value>The id of the parent category.</value>
		public int CategoryId
		{
			get
			{
				return this.LocaleStrings.Category.Id;
			}
		}

		/// <summary>
		/// Gets or sets the color.
		/// </summary>
		/// <value>The color.</value>
		public int? Color
		{
			get
			{
				var value = this.GetAttribute("color", (object)null);
				if (value != null)
				{
					return int.Parse(value.ToString());
				}

				return null;
			}

			set
			{
				this.SetAttribute("color", value);
			}
		}

		/// <summary>
		/// Gets the default value.
		/// </summary>
		/// <value>The default value.</value>
		public string DefaultValue
		{
			get
			{
				return this.GetString(this.Database.DefaultLanguage);
			}
		}

		/// <summary>
		/// Gets or sets whether the value is inactive.
		/// </summary>
		/// <value>Whether the value is inactive.</value>
		public bool Inactive
		{
			get
			{
				return this.GetAttribute("inactive", false);
			}

			set
			{
				this.SetAttribute("inactive", value);
			}
		}

		/// <summary>
		/// Gets a value indicating whether the string is empty or not.
		/// </summary>
		/// <value>Whether the string is empty or not.</value>
		public bool IsEmpty
		{
			get
			{
				foreach (Language language in this.Database.Languages.ActiveLanguages)
				{
					if (!string.IsNullOrWhiteSpace(this.GetAttribute(language.Code)))
					{
						return false;
					}
				}

				return true;
			}
		}

		/// <summary>
		/// Gets or sets the key.
		/// </summary>
		/// <value>The key.</value>
		public string Key
		{
			get
			{
				return this.GetAttribute("key");
			}

			set
			{
				this.SetAttribute("key", value);
			}
		}

		/// <summary>
		/// Gets the parent collection of localized strings.
		/// </summary>
		/// <value>The parent collection of localized strings.</value>
		public LocaleStringCollection LocaleStrings { get; private set; }

		/// <summary>
		/// Gets the string type of the owner of the localized string.
		/// </summary>
		/// <value>The owner type.</value>
		public override string Owner
		{
			get
			{
				return "string";
			}
		}

		/// <summary>
		/// Gets or sets the state of the localized string.
		/// </summary>
		/// <value>The state of the localized string.</value>
		public override ItemState State
		{
			get
			{
				ItemState value = base.State;

				if (value == ItemState.New)
				{
					var category = this.GetAttribute("idcategory", (object)null) as Category;

					if (category != null && !category.IsSystem)
					{
						var field = this.Database.Tables.Fields.FirstOrDefault(f => this.Equals(f.GetAttribute("defaultvalue", (object)null) as LocaleString));
						if (field != null)
						{
							value = ItemState.Modified;
						}
					}
				}

				return value;
			}

			internal set
			{
				base.State = value;
			}
		}

		/// <summary>
		/// Gets or sets the string order.
		/// </summary>
		/// <value>The string order.</value>
		public int StringOrder
		{
			get
			{
				return this.GetAttribute("stringorder", 999);
			}

			set
			{
				this.SetAttribute("stringorder", value);
			}
		}

		/// <summary>
		/// Gets the timestamp.
		/// </summary>
		/// <value>The timestamp.</value>
		public string Timestamp
		{
			get
			{
				return this.GetAttribute("timestamp");
			}
		}

		/// <summary>
		/// Gets an XElement for the localized string.
		/// </summary>
		/// <value>The XML element.</value>
		public override XElement Xml
		{
			get
			{
				var item = new XElement("string");

				item.Add(new XAttribute("idstring", this.GetAttribute("idstring")));
				item.Add(new XAttribute("timestamp", this.GetAttribute("timestamp")));
				item.Add(new XAttribute("idcategory", this.Category.Id));
				item.Add(new XAttribute("stringorder", this.GetAttribute("stringorder")));
				item.Add(new XAttribute("color", this.GetAttribute("color")));
				item.Add(new XAttribute("inactive", this.GetAttribute("inactive")));
				item.Add(new XAttribute("key", this.GetAttribute("key")));

				foreach (Language language in this.Database.Languages.ActiveLanguages)
				{
					item.Add(new XAttribute(language.Code, this.GetString(language.Code)));
				}

				return item;
			}
		}

		/// <summary>
		/// Applies the template corresponding to the localized string.
		/// </summary>
		/// <param name="template">The localized string template.</param>
		internal override void ApplyTemplate(Core.Templates.Template template)
		{
			if (template == null)
			{
				throw new ArgumentRequiredException("template");
			}

			var stringTemplate = template as Template;
			if (stringTemplate == null)
			{
				throw new InvalidTemplateTypeException(template, typeof(Template));
			}

			this.AttachTemplate(stringTemplate);
		}

		/// <summary>
		/// Collects batch xml for a localized string.
		/// </summary>
		/// <param name="batch">The list of xml elements to include in the batch.</param>
		public override void CollectBatchItems(Batch batch)
		{
			var itemState = this.State;

			if (itemState == ItemState.Undefined)
			{
				return;
			}

			if (itemState == ItemState.New && this.Category.IsSystem)
			{
				if (this.IsEmpty)
				{
					return; // don't add empty strings in system categories.
				}

				// Don't save a xml element unnecessarily
				foreach (var attribute in this.ParentAttributes)
				{
					if (attribute.AttributedItem != null && attribute.AttributedItem.State != ItemState.New)
					{
						return;
					}
				}
			}

			base.CollectBatchItems(batch);
		}

		/// <summary>
		/// Checks whether the localized string contains the specified string.
		/// </summary>
		/// <param name="value">The string to check value for.</param>
		/// <returns><c>true</c> if the value exists, otherwise <c>false</c>.</returns>
		public bool ContainsString(string value)
		{
			if (this.Database.Languages == null || this.Database.Languages.ActiveLanguages == null)
			{
				return false;
			}

			return ContainsString(
				this.Database.Languages.ActiveLanguages.Select(l => l.Code).ToArray(),
				value);
		}

		/// <summary>
		/// Checks whether the localized string contains the specified string.
		/// </summary>
		/// <param name="languages">The languages to check</param>
		/// <param name="value">The string to check value for.</param>
		/// <returns><c>true</c> if the value exists, otherwise <c>false</c>.</returns>
		public bool ContainsString(Language[] languages, string value)
		{
			if (languages == null)
			{
				return false;
			}

			return ContainsString(languages.Select(l => l.Code).ToArray(), value);
		}

		/// <summary>
		/// Checks whether the localized string contains the specified string.
		/// </summary>
		/// <param name="languages">The languages to check</param>
		/// <param name="value">The string to check value for.</param>
		/// <returns><c>true</c> if the value exists, otherwise <c>false</c>.</returns>
		public bool ContainsString(string[] languages, string value)
		{
			if (languages == null || languages.Length == 0)
			{
				return false;
			}

			foreach (var language in languages)
			{
				if (string.Compare(value, this.GetAttribute(language), true) == 0)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Detaches the template of the localized string from an existing item.
		/// </summary>
		/// <returns>The detached string template.</returns>
		public override Nordalix.Database.Administration.Core.Templates.Template DetachTemplate()
		{
			var stringTemplate = this.Template as Template;
			if (stringTemplate == null || this.Category.IsShared)
			{
				return stringTemplate;
			}

			base.DetachTemplate();

			var categoryTemplate = this.Category.Template as Core.Templates.CategoryTemplate;
			if (categoryTemplate != null && categoryTemplate.StringTemplates.Contains(stringTemplate))
			{
				this.Category.DetachTemplate();
			}

			return stringTemplate;
		}

		/// <summary>
		/// Finalizes the loaded attribute.
		/// </summary>
		/// <param name="attribute">The attribute.</param>
		/// <returns><c>true</c> if it could be finalized, otherwise <c>false</c>.</returns>
		protected override bool FinalizeLoadedAttribute(Attribute attribute)
		{
			var isFinalized = base.FinalizeLoadedAttribute(attribute);
			if (isFinalized)
			{
				if (string.Compare(attribute.Metadata.Name, "idcategory", true) == 0)
				{
					attribute.SetValue(this.Category, false);
				}
			}

			return isFinalized;
		}

		/// <summary>
		/// Finalizes the update xml.
		/// </summary>
		/// <param name="element">The XML element.</param>
		/// <returns><c>true</c> if the xml has ben modified, otherwise <c>false</c>.</returns>
		protected override bool FinalizeUpdateXml(XElement element)
		{
			if (this.Id > 0 && element.Attributes().Count() == 0 && element.Elements().Count() == 0)
			{
				// No need for an update.
				return false;
			}

			element.Add(new XAttribute("idstring", this.Id));
			element.Add(new XAttribute("idcategory", this.Category.Id));

			return true;
		}

		/// <summary>
		/// Gets the active strings.
		/// </summary>
		/// <param name="languages">The languages.</param>
		/// <returns>The strings.</returns>
		public string[] GetActiveStrings(LanguageCollection languages)
		{
			var strings = new List<string>();

			if (languages != null && languages.ActiveLanguages != null)
			{
				foreach (var language in languages.ActiveLanguages)
				{
					var value = this.GetAttribute(language.Code);
					if (!string.IsNullOrEmpty(value))
					{
						strings.Add(value);
					}
				}
			}

			return strings.ToArray();
		}

		/// <summary>
		/// Gets the batch XML element for a localized string.
		/// </summary>
		/// <param name="batch">The batch.</param>
		/// <returns>The batch XML element.</returns>
		protected override XElement GetBatchXml(List<XElement> batch)
		{
			if (this.State != ItemState.Undefined)
			{
				var itemXml = base.GetBatchXml(batch);
				if (itemXml != null)
				{
					return new XElement(
						"category",
						new XAttribute("idcategory", this.Category.Id),
						itemXml);
				}
			}

			return null;
		}

		/// <summary>
		/// Gets the string for the specified language.
		/// </summary>
		/// <returns>The localized string.</returns>
		public string GetString()
		{
			return this.GetString(string.Empty);
		}

		/// <summary>
		/// Gets the string for the specified language.
		/// </summary>
		/// <param name="language">The language to get the string for.</param>
		/// <returns>The localized string.</returns>
		public string GetString(string language)
		{
			if (string.IsNullOrWhiteSpace(language))
			{
				language = this.Database.DefaultLanguage;
			}

			var attribute = this.Attribute(language);
			if (attribute != null)
			{
				return (string)attribute.Value;
			}

			throw new LanguageNotSupportedException(
				string.Format(
					"The localized string {0} does not support language '{1}'.",
					this.Id,
					language));
		}

		/// <summary>
		/// Gets the strings.
		/// </summary>
		/// <returns>The strings.</returns>
		public string[] GetStrings()
		{
			return GetStrings(this.Database.Languages.ToArray());
		}

		/// <summary>
		/// Gets the string array for the specified languages.
		/// </summary>
		/// <param name="languages">The languages to get the strings for.</param>
		/// <returns>The localized strings.</returns>
		public string[] GetStrings(Language[] languages)
		{
			var strings = new List<string>();
			if (languages != null)
			{
				foreach (Language language in languages)
				{
					var value = this.GetAttribute(language.Code);
					if (!string.IsNullOrEmpty(value))
					{
						strings.Add(value);
					}
				}
			}

			return strings.ToArray();
		}

		/// <summary>
		/// Gets the strings.
		/// </summary>
		/// <param name="languages">The languages.</param>
		/// <returns>The strings.</returns>
		public string[] GetStrings(string[] languages)
		{
			var strings = new List<string>();
			foreach (var language in languages)
			{
				var value = this.GetAttribute(language);
				if (!string.IsNullOrEmpty(value))
				{
					strings.Add(value);
				}
			}

			return strings.ToArray();
		}

		/// <summary>
		/// Sets the active strings.
		/// </summary>
		/// <param name="languages">The languages.</param>
		/// <param name="value">The value.</param>
		public void SetActiveStrings(LanguageCollection languages, string value)
		{
			if (languages != null && languages.ActiveLanguages != null)
			{
				this.SetStrings(languages.ActiveLanguages.Select(l => l.Code).ToArray(), value);
			}
		}

		/// <summary>
		/// Sets the string.
		/// </summary>
		/// <param name="language">The language to set.</param>
		/// <param name="value">The string to set.</param>
		public void SetString(string language, string value)
		{
			if (string.IsNullOrWhiteSpace(language))
			{
				language = this.Database.DefaultLanguage;
			}

			this.SetAttribute(language, value);
		}

		/// <summary>
		/// Sets the strings.
		/// </summary>
		/// <param name="value">The string to set.</param>
		public void SetStrings(string value)
		{
			this.SetStrings(this.Database.Languages.ToArray(), value);
		}

		/// <summary>
		/// Sets the strings.
		/// </summary>
		/// <param name="languages">The languages.</param>
		/// <param name="value">The value.</param>
		public void SetStrings(Language[] languages, string value)
		{
			if (languages != null)
			{
				foreach (var language in languages)
				{
					this.SetString(language.Code, value);
				}
			}
		}

		/// <summary>
		/// Sets the strings.
		/// </summary>
		/// <param name="languages">The languages.</param>
		/// <param name="value">The value.</param>
		public void SetStrings(string[] languages, string value)
		{
			if (languages != null)
			{
				foreach (var language in languages)
				{
					this.SetString(language, value);
				}
			}
		}

		/// <summary>
		/// Returns a simple item that represents the current item and it's child items and attributes.
		/// </summary>
		/// <returns>The simple version of the item.</returns>
		public Core.SimpleItem ToSimple()
		{
			return new Simple.LocaleString(
				this.Id,
				this.ToSimpleAttributes(),
				this.Template);
		}

		/// <summary>
		/// Returns a system locale string that represents the current locale string.
		/// </summary>
		/// <returns>The system version of the item.</returns>
		internal SystemLocaleString ToSystem()
		{
			return new SystemLocaleString(this.Id, this.OwnerElement);
		}
	}
}
