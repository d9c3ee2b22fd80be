/*
 * Holds the databases offered by the counterpart service and finds them by id or name. Each
 * database takes its display name from the language bundle. Equality, ordering and hashing all go
 * by that name ignoring case, so two entries with different ids but the same name count as equal.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Nordalix.Satsuma.Utility.Core;
namespace Nordalix.Satsuma.Par
{
	/// <summary>
	/// Represents a database on LDInspektion Online.
	/// </summary>
	public class OneByOneDatabase : IComparable
	{
		private string _description = string.Empty;
		private string _id = string.Empty;
		private string _name = string.Empty;
		/// <summary>
		/// The name is looked up under "ParDatabase.&lt;id&gt;". When the bundle gives back the id
		/// itself (compared ignoring case), a non-empty description is used instead. For example,
		/// id "db1" coming back as "DB1" takes the description.
		/// </summary>
		internal OneByOneDatabase(string id, string description)
		{
			_id = id;
			_name = LanguageBundle.GetString(String.Format("ParDatabase.{0}", _id));
			if (String.Compare(_name, _id, true) == 0 && !String.IsNullOrEmpty(description))
				_name = description;
		}
		/// <summary>
		/// Setting the id leaves Name unchanged.
		/// </summary>
		internal string Id
		{
			get { return _id; }
			set { _id = value; }
		}
		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		#region IComparable methods
		/// <summary>
		/// Null or non-database objects give -1, so they order after this one.
		/// </summary>
		public int CompareTo(object obj)
		{
			if (obj == null || !(obj is OneByOneDatabase))
				return -1;

			return string.Compare(this.Name, (obj as OneByOneDatabase).Name, true);
		}
		#endregion
		#region object overridings
		public override bool Equals(object obj)
		{
			if (obj == null || !(obj is OneByOneDatabase))
				return false;

			return string.Compare(this.Name, (obj as OneByOneDatabase).Name, true) == 0;
		}
		public override int GetHashCode()
		{
			return StringComparer.CurrentCultureIgnoreCase.GetHashCode(this.Name);
		}
		public override string ToString()
		{
			return this.Name;
		}
		#endregion
	}
	public class OneByOneDatabases : List<OneByOneDatabase>
	{
		/// <summary>
		/// An id match is preferred, and the name is tried only when no id matches.
		/// </summary>
		public OneByOneDatabase Lookup(string index)
		{
			OneByOneDatabase Result = LookupById(index);
			if (Result == null)
				Result = LookupByName(index);

			return Result;
		}
		public OneByOneDatabase LookupById(string id)
		{
			if (!String.IsNullOrEmpty(id))
			{
				foreach (OneByOneDatabase Database in this)
				{
					if (String.Compare(id, Database.Id, true) == 0)
						return Database;
				}
			}
			return null;
		}
		public OneByOneDatabase LookupByName(string name)
		{
			if (!String.IsNullOrEmpty(name))
			{
				foreach (OneByOneDatabase Database in this)
				{
					if (String.Compare(name, Database.Name, true) == 0)
						return Database;
				}
			}
			return null;
		}
	}
}
