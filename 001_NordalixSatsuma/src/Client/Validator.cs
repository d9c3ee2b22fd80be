/*
 * Base for validators that collect validation items, counting items flagged as errors as errors
 * and all the rest as warnings.
 */
using System;
using System.Collections.Generic;

namespace Nordalix.Satsuma.Client
{
	public abstract class Validator
	{
		protected List<ValidationItem> _items = null;

		public int ErrorCount
		{
			get
			{
				int result = 0;

				foreach (ValidationItem item in this.Items)
				{
					if (item.IsError)
					{
						result++;
					}
				}

				return result;
			}
		}

		/// <summary>
		/// While _items is null, each read returns a new empty list that is not kept, so both
		/// counts are zero.
		/// </summary>
		public List<ValidationItem> Items
		{
			get
			{
				if (_items == null)
				{
					return new List<ValidationItem>();
				}
				else
				{
					return _items;
				}
			}
		}

		public int WarningCount
		{
			get
			{
				int result = 0;

				foreach (ValidationItem item in this.Items)
				{
					if (!item.IsError)
					{
						result++;
					}
				}

				return result;
			}
		}

		/// <summary>
		/// Subclasses must assign _items before adding messages, because these methods add to that
		/// list directly.
		/// </summary>
		protected void SetValidationMessage(string message, bool isError)
		{
			_items.Add(new ValidationItem(message, isError));
		}

		protected void SetValidationMessage(Exception exception)
		{
			_items.Add(new ValidationItem(exception));
		}
	}
}
