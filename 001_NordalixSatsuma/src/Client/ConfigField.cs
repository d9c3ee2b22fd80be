/*
 * Models one configured field whose mapped expression refers to source fields written in angle
 * brackets, such as <Name>. Setting the expression collects the distinct bracketed names and
 * resets the required-field list and the cached display text. It also decides whether the
 * expression is a bare field reference that needs no evaluation. Subclasses may validate or
 * rewrite each name and translate between stored and display forms. Equality, hashing and ordering
 * use Name without regard to case.
 */
using System;
using System.Collections.Specialized;

using Nordalix.Satsuma.Data;
using Nordalix.Satsuma.Utility;

namespace Nordalix.Satsuma.Client
{
	public class ConfigField : IComparable
	{
		/// <summary>
		/// Stays true until GetMappedFields finds a lone bare reference, and changes only when
		/// mapped fields are parsed.
		/// </summary>
		bool _isEvaluationRequired = true;

		bool _isRequired;

		string _displayMappedExpression = string.Empty;
		string _key = string.Empty;
		string _mappedExpression = string.Empty;
		StringCollection _mappedFields = null;
		string _name = string.Empty;
		string _originalName = string.Empty;

		StringCollection _requiredMappedFields = new StringCollection();
		protected TableType _type;

		public ConfigField() : base()
		{
		}

		public ConfigField(string name, string mappedExpression)
			: base()
		{
			Name = name;
			MappedExpression = mappedExpression;
		}

		public ConfigField(TableType type)
			: base()
		{
			_type = type;
		}

		public ConfigField(TableType type, string name, string mappedExpression)
			: base()
		{
			_type = type;
			Name = name;
			MappedExpression = mappedExpression;
		}

		public string DisplayMappedExpression
		{
			get
			{
				if (string.IsNullOrEmpty(_displayMappedExpression) && !string.IsNullOrEmpty(_mappedExpression))
				{
					// Display text is built lazily from the stored expression and cached until the
					// expression changes.
					_displayMappedExpression = ResolveMappedExpression(_mappedExpression, true);
				}

				return _displayMappedExpression;
			}
			set
			{
				_displayMappedExpression = value;
				// If the resolved expression differs from the current one, the MappedExpression
				// setter clears the display text just stored, so the next read rebuilds it from
				// the stored form.
				MappedExpression = ResolveMappedExpression(value, false);
			}
		}

		public bool IsEvaluationRequired
		{
			get
			{
				return _isEvaluationRequired;
			}
		}

		public virtual bool IsRequired
		{
			get
			{
				return _isRequired || RequiredMappedFields.Count > 0;
			}
			set
			{
				_isRequired = value;
			}
		}

		public string Key
		{
			get
			{
				return _key;
			}
			set
			{
				_key = value;
			}
		}

		public string MappedExpression
		{
			get
			{
				return _mappedExpression;
			}
			set
			{
				// The comparison is case-sensitive, so a change in letter case alone still
				// reparses the fields.
				if (string.Compare(_mappedExpression, value, false) != 0)
				{
					_mappedExpression = value;
					_displayMappedExpression = string.Empty;

					_requiredMappedFields.Clear();
					_mappedFields = GetMappedFields(value, true);
				}
			}
		}

		public StringCollection MappedFields
		{
			get
			{
				if (_mappedFields == null)
				{
					_mappedFields = GetMappedFields(_mappedExpression, true);
				}

				return _mappedFields;
			}
		}

		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				// Reading OriginalName copies the current name when none is kept, so the first
				// non-empty name is retained: after Name = "A" then Name = "B", OriginalName is
				// "A".
				if (string.IsNullOrWhiteSpace(OriginalName))
				{
					OriginalName = _name;
				}
				_name = value;
			}
		}

		public string OriginalName
		{
			get
			{
				if (string.IsNullOrWhiteSpace(_originalName))
				{
					_originalName = Name;
				}
				return _originalName;
			}
			private set
			{
				_originalName = value;
			}
		}


		public StringCollection RequiredMappedFields
		{
			get
			{
				return _requiredMappedFields;
			}
		}

		public TableType Type
		{
			get
			{
				return _type;
			}
		}

		protected StringCollection GetMappedFields(string expression, bool validate)
		{
			StringCollection mappedFields = new StringCollection();

			if (!string.IsNullOrEmpty(expression))
			{
				// Splitting "<a> + <b>" on '<' gives "", "a> + " and "b>", so a and b are taken;
				// "<>" is skipped because its '>' is at position 0.
				foreach (string text in expression.Split('<'))
				{
					int pos = text.IndexOf('>');
					if (pos > 0)
					{
						string mappedField = text.Substring(0, pos);

						if (!validate || ValidateMapppedField(ref mappedField))
						{
							if (!string.IsNullOrEmpty(mappedField) && !mappedFields.Contains(mappedField))
							{
								mappedFields.Add(mappedField);
							}
						}
					}
				}
			}

			// Only an expression that is exactly one reference, either bare like <a> or in double
			// quotes, compared without case, skips evaluation.
			if (mappedFields.Count == 1 && string.Compare(string.Format("\"<{0}>\"", mappedFields[0]), expression, true) == 0)
			{
				_isEvaluationRequired = false;
			}
			else if (mappedFields.Count == 1 && string.Compare(string.Format("<{0}>", mappedFields[0]), expression, true) == 0)
			{
				_isEvaluationRequired = false;
			}
			else
			{
				_isEvaluationRequired = true;
			}

			return mappedFields;
		}

		protected virtual string ResolveMappedExpression(string expression, bool toDisplay)
		{
			return expression;
		}

		protected virtual bool ValidateMapppedField(ref string field)
		{
			// Default behaviour is to accept field names...
			return !string.IsNullOrEmpty(field);
		}

		public override bool Equals(object obj)
		{
			if (obj == null || !(obj is ConfigField))
			{
				return false;
			}

			return string.Compare(Name, (obj as ConfigField).Name, true) == 0;
		}

		public override int GetHashCode()
		{
			return StringComparer.CurrentCultureIgnoreCase.GetHashCode(Name);
		}

		#region IComparable Members

		public int CompareTo(object obj)
		{
			if (obj == null || !(obj is ConfigField))
			{
				return -1;
			}

			return string.Compare(Name, (obj as ConfigField).Name, true);
		}

		#endregion
	}
}
