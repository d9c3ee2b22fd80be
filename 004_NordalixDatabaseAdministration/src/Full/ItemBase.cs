using System;
using System.Collections.Generic;

using Nordalix.Database.Administration.Core;

namespace Nordalix.Database.Administration.Full
{
	/// <summary>
	/// Provides an item (usually a database object).
	/// </summary>
	public abstract class ItemBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ItemBase"/> class.
		/// </summary>
		/// <param name="database">The database that this item belong to. You cannot specify value <c>null</c>.</param>
		protected ItemBase(Database database)
		{
			if (database == null)
			{
				throw new ArgumentException("database must be specified.");
			}

			this.Database = database;
		}

		/// <summary>
		/// Gets the database that this item belongs to.
		/// </summary>
		public Database Database { get; private set; }

		/// <summary>
		/// Gets or sets the primary key value of this item.
		/// </summary>
		public virtual int Id { get; internal set; }

		/// <summary>
		/// Gets the name of the owner (or table) of this item.
		/// </summary>
		/// <remarks>
		/// This value should always be in lower case format.
		/// </remarks>
		public virtual string Owner
		{
			get { return this.GetType().Name.ToLower(); }
		}

		/// <summary>
		/// Contains the state of this instance.
		/// </summary>
		protected ItemState _state;

		/// <summary>
		/// Gets or (internal) sets the state of this item.
		/// </summary>
		/// <remarks>
		/// Exceptions are cases in which this item has been newly inserted. Then you can not mark it as
		/// undefined.
		/// </remarks>
		public virtual ItemState State
		{
			get
			{
				return _state;
			}

			internal set
			{
				if (_state != value)
				{
					if ((_state == ItemState.New) && (value == ItemState.Undefined))
					{
						_state = value;
					}
					else if (value == ItemState.Deleted)
					{
						_state = value;
					}
					else if (_state != ItemState.New)
					{
						_state = value;
					}
				}
			}
		}

		/// <summary>
		/// Deletes this item.
		/// </summary>
		public abstract void Delete();

		/// <summary>
		/// Determines wheter a specified object is equal to the current object.
		/// </summary>
		/// <param name="obj">The object to determine.</param>
		/// <returns><c>true</c> if the specified object has the same type and value of this object; otherwise <c>false</c>.</returns>
		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}

			if (this.GetType() == obj.GetType())
			{
				return (this.GetHashCode() == obj.GetHashCode());
			}
			else
			{
				int o = 0;
				if (int.TryParse(obj.ToString(), out o))
				{
					return (this.Id == o);
				}
			}

			return false;
		}

		/// <summary>
		/// Gets a hash code for this instance.
		/// </summary>
		/// <returns>A 32-bit signed integer hash code.</returns>
		public override int GetHashCode()
		{
			return string.Format("{0}{1}", this.Owner, this.Id).GetHashCode();
		}

		/// <summary>
		/// Used internally for logging various information during execution.
		/// </summary>
		protected static readonly log4net.ILog _log = log4net.LogManager.
													  GetLogger(System.Reflection.
																MethodBase.GetCurrentMethod().
																DeclaringType);

		/// <summary>
		/// Dictionary for storing objects that are not to be stored in
		/// the object's xml according to whatever convention this interface
		/// user chooses to implement.
		/// </summary>
		protected Dictionary<string, object> _tags = new Dictionary<string, object>();

		/// <summary>
		/// Gets a user defined value that are associated with this instance.
		/// </summary>
		/// <param name="key">The name.</param>
		/// <param name="defaultValue">The default value, used when key is not found: "John Smith", 1.2d, null.</param>
		/// <returns><b><paramref name="defaultValue"/></b> if not found, otherwise the found value - of type object.</returns>
		/// <exception cref="ArgumentException">key cannot be <c>null</c> or empty.</exception>
		public object GetTag(string key, object defaultValue)
		{
			/// If the key is null or empty throw an exception to avoid a <see cref="NullException"/> being thrown by the <see cref="Dictionary"/>. 
			if (string.IsNullOrEmpty(key))
			{
				throw new ArgumentException("key cannot be null or empty.");
			}

			object value;
			_tags.TryGetValue(key.ToLower(), out value);

			if (value == null)
			{
				return defaultValue;
			}

			return value;
		}

		/// <summary>
		/// Sets a user defined value that are associated with this instance.
		/// </summary>
		/// <param name="key">The key by which the value is retrieveable using <see cref="GetTag"/>.</param>
		/// <param name="value">The value to pass - "John Smith", 1.2d.</param>
		/// <exception cref="ArgumentException">key cannot be <c>null</c> or empty.</exception>
		public void SetTag(string key, object value)
		{
			/// If the key is null or empty throw an exception to avoid a <see cref="NullException"/> being thrown by the <see cref="Dictionary"/>. 
			if (string.IsNullOrEmpty(key))
			{
				throw new ArgumentException("key cannot be null or empty.");
			}

			if (value == null)
			{
				_tags.Remove(key.ToLower());
			}
			else
			{
				_tags[key.ToLower()] = value;
			}
		}
	}
}
