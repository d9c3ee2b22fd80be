/*
 * Base for client configuration stores. Subclasses implement typed reads and writes keyed by
 * section and key, and may supply field mappings per table type. Saving and refreshing raise
 * events for listeners, and a modified flag lets callers track unsaved changes.
 */
using System;
using System.Diagnostics;
using System.Reflection;

using log4net;

using Nordalix.Satsuma.Data;

namespace Nordalix.Satsuma.Client
{
	public abstract class Config
	{
		protected static readonly log4net.ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Nothing in this class sets the flag; callers and subclasses set and clear it through
		/// Modified.
		/// </summary>
		protected bool _modified = false;

		public abstract bool Read(string section, string key, bool defaultValue);
		public abstract int Read(string section, string key, int defaultValue);
		public abstract string Read(string section, string key, string defaultValue);

		public abstract void Write(string section, string key, bool value);
		public abstract void Write(string section, string key, int value);
		public abstract void Write(string section, string key, string value);

		public event EventHandler Saved;

		public event EventHandler Refreshed;

		public bool Modified
		{
			get
			{
				return _modified;
			}

			set
			{
				_modified = value;
			}
		}

		/// <summary>
		/// The field-mapping members log a debug message and throw NotImplementedException unless a
		/// subclass overrides them.
		/// </summary>
		public virtual ConfigFields<ConfigField> GetInputFields(TableType type)
		{
			_log.Debug("Some features requires a explicit implementation of [Config.GetInputFields].");
			throw new NotImplementedException();
		}

		public virtual string GetLinkField(
			TableType linkFromType, TableType linkToType)
		{
			_log.Debug("Some features requires a explicit implementation of [Config.GetLinkField].");
			throw new NotImplementedException();
		}

		public virtual ConfigFields<ConfigField> GetOutputFields(TableType type)
		{
			_log.Debug("Some features requires a explicit implementation of [Config.GetOutputFields].");
			throw new NotImplementedException();
		}

		/// <summary>
		/// Refresh and Save only raise their events, so an override that skips the base call raises
		/// no event.
		/// </summary>
		public virtual void Refresh()
		{
			if (Refreshed != null)
			{
				Refreshed(this, new EventArgs());
			}
		}

		public virtual void Save()
		{
			if (Saved != null)
			{
				Saved(this, new EventArgs());
			}
		}
	}
}
