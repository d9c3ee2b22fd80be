using System;
using System.Collections.Generic;
using Nordalix.Satsuma.Data;
using Nordalix.Satsuma.Utility.Core;

namespace Nordalix.Satsuma.Search
{
	/// <summary>
	/// A counterpart's store: searches its records, keeps the shopping cart (companies keyed by
	/// bip id, each with its persons) and, when the cart is processed, buys every record and
	/// updates or creates the corresponding CRM records through the dispatcher.
	/// </summary>
	public abstract class Store : DataProcessor
	{
		protected ISearchDispatcher _dispatcher;
		protected Dictionary<string, CartItem> _cartItems = new Dictionary<string, CartItem>(StringComparer.OrdinalIgnoreCase);
		protected List<CrmXmlRecord> CachedCrmRecords = new List<CrmXmlRecord>();

		protected Store(ISearchDispatcher dispatcher)
		{
			if (dispatcher == null)
				throw new Exception("The parameter [dispatcher] cannot be null.");

			_dispatcher = dispatcher;
		}

		public event AddingRecordToCartEventHandler AddingRecordToCart;
		public event CartChangedEventHandler CartChanged;
		public event EventHandler CartProcessed;

		#region Properties
		public abstract ISearchManager SearchManager { get; }
		public abstract string StoreCaption { get; }
		public abstract string StoreDescription { get; }

		public ISearchDispatcher Dispatcher
		{
			get { return _dispatcher; }
		}

		public CrmXmlRecord CurrentCrmRecord
		{
			get { return _dispatcher.CurrentCrmRecord; }
		}

		/// <summary>
		/// The number of companies and persons in the cart.
		/// </summary>
		public int CartItemCount
		{
			get { return GetCartItemCount(TableType.Company) + GetCartItemCount(TableType.Person); }
		}
		#endregion

		#region Abstract methods
		protected abstract void BuyAndUpdateBipRecord(BipXmlRecord bipRecord, BipXmlRecord parentBipRecord);
		protected abstract CrmXmlRecord CreateRecord(BipXmlRecord bipRecord, CrmXmlRecord parentRecord);
		protected abstract BipXmlRecord GetCompanyRecord(BipXmlRecord record);
		protected abstract List<DataFieldPair> GetDataFields(TableType tableType);
		protected abstract XmlRecords<CrmXmlRecord> QueryForCrmRecords(CartItem item);
		public abstract bool HandleIncorrectlySavedRecords();
		public abstract XmlRecords<BipXmlRecord> GetPersonsFromCart(BipXmlRecord companyRecord);
		public abstract XmlRecords<BipXmlRecord> SearchForCompanies();
		public abstract XmlRecords<BipXmlRecord> SearchForPersons(BipXmlRecord companyRecord);
		#endregion

		#region Cart
		/// <summary>
		/// Starts adding a record to the cart. A company being updated in update mode goes
		/// straight in with the current CRM record; otherwise the CRM records it may update are
		/// queried and handed to <see cref="AddingRecordToCart"/>, whose handler picks one (or none,
		/// to create a new record) and calls <see cref="AddItemToCart"/>.
		/// </summary>
		public void TryAddRecordToShoppingCart(BipXmlRecord record)
		{
			if (record == null)
				throw new Exception("The parameter [record] cannot be null.");

			if (IsRecordInCart(record))
				return;

			CartItem item;
			if (record.Type == TableType.Person)
			{
				BipXmlRecord company = GetCompanyRecord(record);
				if (!_cartItems.ContainsKey(company.Id))
					throw new Exception(LanguageBundle.GetString("Store.CompanyNotInCart"));

				item = new CartItem(record, company.Id);
			}
			else
				item = new CartItem(record, string.Empty);

			if (item.Type == TableType.Company && _dispatcher.Mode == SearchMode.Current
				&& CurrentCrmRecord != null && CurrentCrmRecord.Type == TableType.Company)
			{
				item.CrmRecord = CurrentCrmRecord;
				AddItemToCart(item);
				return;
			}

			XmlRecords<CrmXmlRecord> crmRecords = QueryForCrmRecords(item);
			if (AddingRecordToCart != null)
				AddingRecordToCart(this, new AddingRecordToCartEventArgs(item, crmRecords));
			else
				AddItemToCart(item);
		}

		public void AddItemToCart(CartItem item)
		{
			if (item == null)
				throw new Exception("The parameter [item] cannot be null.");

			if (item.Type == TableType.Person)
			{
				CartItem companyItem;
				if (!_cartItems.TryGetValue(item.ParentBipId, out companyItem))
					throw new Exception(LanguageBundle.GetString("Store.CompanyNotInCart"));

				companyItem.Children[item.BipId] = item;
			}
			else
				_cartItems[item.BipId] = item;

			OnCartChanged(item.BipRecord, CartChange.Added);
		}

		public void RemoveRecordFromCart(BipXmlRecord record)
		{
			if (record == null)
				return;

			CartItem companyItem;
			if (record.Type == TableType.Company)
			{
				if (!_cartItems.TryGetValue(record.Id, out companyItem))
					return;

				// The company's persons leave the cart with it.
				foreach (CartItem personItem in new List<CartItem>(companyItem.Children.Values))
				{
					companyItem.Children.Remove(personItem.BipId);
					OnCartChanged(personItem.BipRecord, CartChange.Removed);
				}

				_cartItems.Remove(record.Id);
				OnCartChanged(companyItem.BipRecord, CartChange.Removed);
			}
			else if (_cartItems.TryGetValue(record.ParentId, out companyItem) && companyItem.Children.Remove(record.Id))
				OnCartChanged(record, CartChange.Removed);
		}

		public bool IsRecordInCart(BipXmlRecord record)
		{
			if (record == null)
				return false;

			if (record.Type == TableType.Company)
				return _cartItems.ContainsKey(record.Id);

			CartItem companyItem;
			return _cartItems.TryGetValue(record.ParentId, out companyItem) && companyItem.Children.ContainsKey(record.Id);
		}

		public bool IsParentRecordInCart(BipXmlRecord record)
		{
			return record != null && !string.IsNullOrEmpty(record.ParentId) && _cartItems.ContainsKey(record.ParentId);
		}

		public int GetCartItemCount(TableType type)
		{
			if (type == TableType.Company)
				return _cartItems.Count;

			int count = 0;
			if (type == TableType.Person)
			{
				foreach (CartItem companyItem in _cartItems.Values)
					count += companyItem.Children.Count;
			}
			return count;
		}

		/// <summary>
		/// Returns cart items for the company's persons that the dispatcher gives for the current
		/// CRM record and that match one of the company's persons at the counterpart on bip id;
		/// each item carries the CRM person it will update. Persons already in the cart are left out.
		/// </summary>
		public IEnumerable<CartItem> GetPersonCartItemsMatchedOnCompany(BipXmlRecord companyRecord)
		{
			List<CartItem> items = new List<CartItem>();

			CartItem companyItem;
			if (companyRecord == null || !_cartItems.TryGetValue(companyRecord.Id, out companyItem))
				return items;

			XmlRecords<CrmXmlRecord> crmPersons = _dispatcher.GetPeopleFromCartItem(companyItem, CurrentCrmRecord);
			if (crmPersons == null || crmPersons.Count == 0)
				return items;

			foreach (BipXmlRecord person in SearchForPersons(companyRecord))
			{
				if (IsRecordInCart(person))
					continue;

				foreach (CrmXmlRecord crmPerson in crmPersons)
				{
					if (!string.IsNullOrEmpty(crmPerson.BipId) && string.Compare(crmPerson.BipId, person.Id, StringComparison.OrdinalIgnoreCase) == 0)
					{
						CartItem item = new CartItem(person, companyItem.BipId);
						item.CrmRecord = crmPerson;
						items.Add(item);
						break;
					}
				}
			}

			return items;
		}

		/// <summary>
		/// Buys every record in the cart, creates the CRM records that have none, copies the
		/// mapped fields into the CRM records, hands them to the dispatcher and empties the cart.
		/// </summary>
		public void ProcessCart()
		{
			XmlRecords<CrmXmlRecord> companies = new XmlRecords<CrmXmlRecord>(TableType.Company);
			XmlRecords<CrmXmlRecord> persons = new XmlRecords<CrmXmlRecord>(TableType.Person);

			foreach (CartItem companyItem in _cartItems.Values)
			{
				CrmXmlRecord company = ProcessItem(companyItem, null, null);
				companies.Add(company);

				foreach (CartItem personItem in companyItem.Children.Values)
					persons.Add(ProcessItem(personItem, companyItem.BipRecord, company));
			}

			if (companies.Count > 0)
				_dispatcher.Update(companies);

			if (persons.Count > 0)
				_dispatcher.Update(persons);

			_dispatcher.EndBatch();

			_cartItems.Clear();

			if (CartProcessed != null)
				CartProcessed(this, EventArgs.Empty);
		}
		#endregion

		private CrmXmlRecord ProcessItem(CartItem item, BipXmlRecord parentBipRecord, CrmXmlRecord parentCrmRecord)
		{
			BuyAndUpdateBipRecord(item.BipRecord, parentBipRecord);

			if (item.CrmRecord == null)
				item.CrmRecord = CreateRecord(item.BipRecord, parentCrmRecord);

			UpdateRecord(GetDataFields(item.Type), item.BipRecord, item.CrmRecord);
			CachedCrmRecords.Add(item.CrmRecord);

			return item.CrmRecord;
		}

		protected void OnCartChanged(BipXmlRecord record, CartChange change)
		{
			if (CartChanged != null)
				CartChanged(this, new CartChangedEventArgs(record, change));
		}
	}
}
