using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Nordalix.Database.Administration.Core
{
	[DataContract(IsReference = true)]
	public class AttributeMetadataOptionCollection
	{

		[DataMember]
		internal List<AttributeMetadataOption> _options = new List<AttributeMetadataOption>();


		#region Constructors

		internal AttributeMetadataOptionCollection()
		{
		}

		#endregion // Constructors


		#region Properties

		/// <summary>
		/// Count.
		/// </summary>
		public int Count
		{
			get
			{
				return _options.Count;
			}
		}

		#endregion // Properties


		#region Methods

		/// <summary>
		/// Inser an option.
		/// </summary>
		/// <param name="option"></param>
		internal void Insert(AttributeMetadataOption option)
		{
			if (option != null)
			{
				if (Lookup(option.Value) == null)
				{
					_options.Add(option);
				}
			}
		}

		/// <summary>
		/// Return true if the option id is available in the collection.
		/// </summary>
		/// <param name="option"></param>
		/// <returns></returns>
		public bool IsValidOption(AttributeMetadataOption option)
		{
			return option != null && Lookup(option.Value) != null;
		}

		/// <summary>
		/// Lookup an option by Id.
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		public AttributeMetadataOption Lookup(int key)
		{
			return _options.SingleOrDefault(i => i.Value == key);
		}

		/// <summary>
		/// Lookup an option.
		/// </summary>
		/// <param name="key">Can be a string with name or Id or an integer with the Id.</param>
		/// <returns></returns>
		public AttributeMetadataOption Lookup(object key)
		{
			AttributeMetadataOption result = null;
			if (key != null)
			{
				result = key as AttributeMetadataOption;
				if (result == null)
				{
					int id = 0;
					// Key is not an IAttributeMetadataOption, i.e. it is Id or Name.
					if ((Int32.TryParse(key.ToString(), out id)))
					{
						result = _options.SingleOrDefault(i => i.Value == id);
					}
					else
					{
						result = _options.SingleOrDefault(i => String.Compare(i.Name, key.ToString(), StringComparison.CurrentCultureIgnoreCase) == 0);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// As list.
		/// </summary>
		/// <returns></returns>
		public List<AttributeMetadataOption> ToList()
		{
			return _options.ToList();
		}

		#endregion // Methods
	}
}
