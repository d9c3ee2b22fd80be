/*
 * Keeps an attribute's locale strings in a List held in _value and exposes them as arrays. The
 * setter accepts null, blank text, a single LocaleString or a LocaleString array; it replaces the
 * list and marks the attribute dirty only when the set of ids differs. ToString renders the ids
 * between semicolons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Nordalix.Database.Administration.Core;

namespace Nordalix.Database.Administration.Simple
{
	/// <summary>
	/// Represents an attribute containing multiple locale strings.
	/// </summary>
	[DataContract(IsReference = true)]
	[KnownType(typeof(List<LocaleString>))]
	public class AttributeLocaleStringArray : Core.Attribute
	{
		/// <summary>
		/// Initializes a new instance of AttributeLocaleStringArray class.
		/// </summary>
		internal AttributeLocaleStringArray(AttributeMetadata metadata, LocaleString[] strings)
			: base(metadata)
		{
			// _value is always a List, so the other members cast it without a null check.
			this._value = new List<LocaleString>();
			if (strings != null && strings.Length > 0)
			{
				(this._value as List<LocaleString>).AddRange(strings);
			}
		}


        /// <summary>
        /// Gets or sets the value of the attribute.
        /// </summary>
        public override object Value
		{
			// ToArray returns a new array, so changes made to it by callers do not touch the
			// stored list.
			get { return (this._value as List<LocaleString>).ToArray(); }

			set
			{
				var localeStrings = CreateLocaleStringArray(value);
				// A null result is compared as an empty array, so clearing an already empty
				// attribute does not set IsDirty.
				if (!this.AreArraysEqual(localeStrings ?? new LocaleString[0], (this._value as List<LocaleString>).ToArray()))
				{
					this._value = new List<LocaleString>();
					if (localeStrings != null)
					{
						(this._value as List<LocaleString>).AddRange(localeStrings);
					}
					this.IsDirty = true;
				}
			}
		}

		#region Private methods

		private bool AreArraysEqual(LocaleString[] a, LocaleString[] b)
		{
			if (a == null && b == null)
			{
				return true;
			}
			else if (a == null || b == null)
			{
				return false;
			}
			
			if (a.Count() != b.Count())
			{
				return false;
			}

			// Order is ignored: ids [1, 2] and [2, 1] have equal length and every id of a is found
			// in b, so they are equal.
			return !a.Any((aa) => !b.Any((bb) => aa.Id == bb.Id));
		}
		private LocaleString[] CreateLocaleStringArray(object value)
		{
			// Blank text such as an empty string means clear and returns null.
			if (value == null || string.IsNullOrWhiteSpace(value.ToString()))
			{
				// No value specified.
				return null;
			}

			if (value is LocaleString)
			{
				return new[] { value as LocaleString };
			}
			else if (value is LocaleString[])
			{
				return value as LocaleString[];
			}

			throw new ArgumentException("value must be null, a LocaleString or an array of LocaleString.");
		}

		#endregion

		/// <summary>
		/// Gets the string value of the attribute.
		/// </summary>
		public override string ToString()
		{
			var strings = (this._value as List<LocaleString>).ToArray();
			if (strings == null || strings.Length == 0)
			{
				return string.Empty;
			}

			// Locale strings with ids 3 and 7 produce ";3;7;".
			return string.Format(";{0};", string.Join(";",
				strings.Select((s) => s.Id.ToString()).ToArray()));
		}
	}
}
