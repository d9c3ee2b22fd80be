/*
 * Keeps an in-memory list of named database settings loaded through the data wrapper, and writes
 * changed settings back. The constructor loads the list at once through Refresh. Save sends only
 * the modified settings and then rebuilds the list from the XML the server returns, so Setting
 * objects held from before Save are no longer in the list. The typed getters all go through the
 * string getter and fall back to the given default. The two static members bypass the list and
 * call stored procedures directly for one setting at a time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

using Nordalix.Data.Components.Wrapper;

using Nordalix.Database.Administration.Core;
using Nordalix.Database.Administration.Core.Utils;

namespace Nordalix.Database.Administration.Full
{
	public class Settings
	{
		private readonly List<Setting> _settings = new List<Setting>();

		public Settings(Database database)
		{
			if (database == null)
			{
				throw new ArgumentRequiredException("database");
			}

			Database = database;
			Refresh();
		}

		public int Count
		{
			get { return _settings.Count; }
		}
		public Database Database { get; private set; }

		public List<Setting>.Enumerator GetEnumerator()
		{
			return _settings.GetEnumerator();
		}

		public string GetSetting(string name, string defaultValue)
		{
			var setting = Lookup(name);
			if (setting == null)
				return defaultValue;

			return setting.Value;
		}

		public int GetSetting(string name, int defaultValue)
		{
			int result;
			// The default is turned into invariant text so that a missing setting parses back to
			// it, and a stored value that is not an integer also gives the default. Example: the
			// value 'abc' with default 5 returns 5.
			if (!Int32.TryParse(GetSetting(name, defaultValue.ToString(CultureInfo.InvariantCulture)), out result))
				return defaultValue;

			return result;
		}

		public bool GetSetting(string name, bool defaultValue)
		{
			// The value is read as an integer: 0 is false and any other integer is true, so '2'
			// gives true, while text such as 'true' fails to parse and returns the default.
			return GetSetting(name, defaultValue ? 1 : 0) != 0;
		}

		internal static object GetSetting(Database database, string name, object defaultValue)
		{
			var sp = new StoredProcedure(database.Server, database.Name, "lsp_getsettings");
			sp.Parameters.Add("@@filter", name);
			var result = sp.Execute(false);
			// The procedure is filtered by name, but the result is still matched by name ignoring
			// case and the first match is used; no match returns defaultValue.
			var element = result.Data.Elements("setting").FirstOrDefault(e => string.Compare(e.GetAttributeValueString("name"), name, StringComparison.OrdinalIgnoreCase) == 0);
			return (element != null) ? element.GetAttributeValue("value", defaultValue) : defaultValue;
		}

		public Setting Lookup(string name)
		{
			// Blank names return null; the match is ordinal and ignores case.
			return String.IsNullOrWhiteSpace(name) ? null : _settings.FirstOrDefault(s => String.Compare(name, s.Name, StringComparison.OrdinalIgnoreCase) == 0);
		}

		public void Refresh()
		{
			Nordalix.Data.Components.Wrapper.Database database = null;
			try
			{
				database = new Nordalix.Data.Components.Wrapper.Database
				{
					Server = Database.Server,
					SessionIdentifier = Database.SessionId
				};

				// The returned text must be well-formed XML or XElement.Parse throws, and the
				// finally block destroys the wrapper in either case.
				Refresh(XElement.Parse(database.getSettings(string.Empty)));
			}
			finally
			{
				if (database != null)
					database.Destroy();
			}
		}

		public void Refresh(XElement element)
		{
			// Clearing first makes each refresh replace the list, and a null element leaves it
			// empty.
			if (_settings.Any())
				_settings.Clear();

			if (element == null)
				return;

			// Where runs lazily while AddRange adds, so Lookup sees the settings already added:
			// the first element with a given name is kept and later duplicates are dropped.
			_settings.AddRange(element.Elements("setting").Select(e => new Setting(e)).Where(setting => Lookup(setting.Name) == null));
		}

		public void Save()
		{
			var element = new XElement("settings");
			// Only settings flagged IsModified are sent.
			_settings.Where(e => e.IsModified).ToList().ForEach(e => element.Add(e.Xml));

			Nordalix.Data.Components.Wrapper.Database database = null;
			try
			{
				database = new Nordalix.Data.Components.Wrapper.Database
				{
					Server = Database.Server,
					SessionIdentifier = Database.SessionId
				};

				// The server's response replaces the whole list.
				Refresh(XElement.Parse(database.UpdateSettings(element.ToString())));
			}
			finally
			{
				if (database != null)
					database.Destroy();
			}
		}

		internal static void SaveSetting(Database database, string name, object value)
		{
			var sp = new StoredProcedure(database.Server, database.Name, "lsp_setsettings");
			// The setting is always written as not read-only, and a null value becomes an empty
			// string.
			sp.Parameters.Add("@@xml", new XElement("settings",
				new XElement("setting",
					new XAttribute("name", name),
					new XAttribute("readonly", "0"),
					new XAttribute("value", (value != null) ? value.ToString() : string.Empty)
				)).ToString());
			sp.Execute(false);
		}

		public void SetSetting(string name, object value)
		{
			var setting = Lookup(name);
			if (setting == null)
			{
				// A missing setting is created locally with placeholder value text and added to
				// the list, and its value is overwritten below; nothing is sent to the database
				// here.
				setting = new Setting(new XElement("setting",
					new XAttribute("name", name),
					new XAttribute("readonly", "0"),
					new XAttribute("value", "NULL")
				));
				_settings.Add(setting);
			}

			// Null is stored as an empty string, matching SaveSetting.
			setting.Value = (value != null) ? value.ToString() : string.Empty;
		}
	}
}
