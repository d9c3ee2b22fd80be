using System;
using System.Collections.Generic;
using Nordalix.Satsuma.Data;

namespace Nordalix.Satsuma.Search
{
	/// <summary>
	/// A record in the shopping cart: the counterpart's record, the CRM record it will update
	/// (null when a new CRM record is to be created) and, for a company, its persons in the cart.
	/// </summary>
	public class CartItem
	{
		private readonly BipXmlRecord _bipRecord;
		private readonly string _parentBipId;
		private readonly Dictionary<string, CartItem> _children = new Dictionary<string, CartItem>(StringComparer.OrdinalIgnoreCase);

		public CartItem(BipXmlRecord bipRecord, string parentBipId)
		{
			if (bipRecord == null)
				throw new Exception("The parameter [bipRecord] cannot be null.");

			_bipRecord = bipRecord;
			_parentBipId = parentBipId ?? string.Empty;
		}

		public string BipId
		{
			get { return _bipRecord.Id; }
		}

		public BipXmlRecord BipRecord
		{
			get { return _bipRecord; }
		}

		/// <summary>
		/// The persons in the cart that belong to this company, keyed by their bip id.
		/// </summary>
		public Dictionary<string, CartItem> Children
		{
			get { return _children; }
		}

		public string CrmId
		{
			get { return CrmRecord != null ? CrmRecord.Id : string.Empty; }
		}

		public CrmXmlRecord CrmRecord { get; set; }

		public string ParentBipId
		{
			get { return _parentBipId; }
		}

		public TableType Type
		{
			get { return _bipRecord.Type; }
		}
	}
}
