/*
 * A list of config fields for one table type, with lookups that match names, keys and mapped
 * source fields without regard to case. Each lookup returns the first match in list order, or null
 * when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

using Nordalix.Satsuma.Data;
using Nordalix.Satsuma.Utility;

namespace Nordalix.Satsuma.Client
{
	public class ConfigFields<T> : List<T> where T : ConfigField
	{
		TableType _type = TableType.None;

		public ConfigFields()
		{
		}

		public ConfigFields(TableType type)
		{
			_type = type;
		}

		public StringCollection AllMappedFields
		{
			get
			{
				// Names are lowered before the duplicate check, so <Name> and <NAME> in different
				// fields count once.
				StringCollection collection = new StringCollection();

				foreach (T field in this)
				{
					foreach (string mappedField in field.MappedFields)
					{
						if (!collection.Contains(mappedField.ToLower()))
						{
							collection.Add(mappedField.ToLower());
						}
					}
				}

				return collection;
			}
		}

		public TableType Type
		{
			get
			{
				return _type;
			}
		}

		public T ItemByName(string name)
		{
			foreach (T field in this)
			{
				if (string.Compare(field.Name, name, true) == 0)
				{
					return field;
				}
			}

			return null;
		}

		public T ItemByKey(string key)
		{
			foreach (T field in this)
			{
				if (string.Compare(field.Key, key, true) == 0)
				{
					return field;
				}
			}

			return null;
		}

		public T ItemByMappedField(string field)
		{
			foreach (T configField in this)
			{
				// A first pass prefers fields mapped to that source field alone. With B "<x> <y>"
				// listed before A "<x>", a lookup of x returns A. Only after that does a second
				// pass accept any field that includes it.
				if (configField.MappedFields.Count == 1 &&
					string.Compare(configField.MappedFields[0], field, true) == 0)
				{
					return configField;
				}
			}

			foreach (T configField in this)
			{
				if (configField.MappedFields.Count > 0)
				{
					foreach (string mappedField in configField.MappedFields)
					{
						if (string.Compare(mappedField, field, true) == 0)
						{
							return configField;
						}
					}
				}
			}

			return null;
		}

		public T ItemByMappedFields(string[] fields)
		{
			T result = null;

			foreach (T testField in this)
			{
				// A field qualifies when its mapped fields contain every requested name, compared
				// in lower case; an empty array matches the first field in the list.
				if (testField.MappedFields.Count >= fields.Length)
				{
					StringCollection mappedFields = new StringCollection();
					result = testField;

					foreach (string mappedField in testField.MappedFields)
					{
						mappedFields.Add(mappedField.ToLower());
					}

					for (int i = 0; i < fields.Length && result != null; i++)
					{
						if (!mappedFields.Contains(fields[i].ToLower()))
						{
							result = null;
						}
					}

					if (result != null)
					{
						break;
					}
				}
			}

			return result;
		}
	}
}
