/*
 * Runs company and person searches against the counterpart one request at a time and links the
 * results to client CRM records through the dispatcher. Every record a search fetches is copied
 * into the shared _parRecords XML cache, skipping companies already held with the same field-45
 * and persons with the same field-30. Person searches and the company lookup for a person are then
 * answered from that cache. CRM candidates are found by sending a condition document to the
 * dispatcher and dropping ids already matched to other cart items. The constructor starts a
 * dispatcher batch before anything else runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Nordalix.Satsuma.Data;
using Nordalix.Satsuma.Client;
using Nordalix.Satsuma.Search;
using Nordalix.Satsuma.Utility;
using Nordalix.Satsuma.Utility.Core;
namespace Nordalix.Satsuma.Par
{
	/// <summary>
	/// Contains methods for searching and updating individual records with a one by one lookup
	/// against a counterpart's web site.
	/// </summary>
	public class OneByOneStore : Store
	{
		private ParConfig _config;
		private XmlRecords<BipXmlRecord> _lastCompanySearchRecords = null;
		private XmlDocument _parRecords = null;
		private OneByOneSearchManager _searchManager = null;
		/// <summary>
		/// The config is cast with as, so it is null when the client's config is not a ParConfig.
		/// The cache starts as an empty records root because AddRecords appends to its
		/// DocumentElement and the lookups use /records paths.
		/// </summary>
		public OneByOneStore(IOneByOneDispatcher dispatcher)
			: base(dispatcher)
		{
			_config = this._dispatcher.Client.Config as ParConfig;
			_dispatcher.BeginBatch();

			this._parRecords = new XmlDocument();
			this._parRecords.LoadXml("<?xml version=\"1.0\" encoding=\"utf-16\"?><records/>");
		}
		#region Properties
		/// <summary>
		/// Created on first read and reused afterwards.
		/// </summary>
		public override ISearchManager SearchManager
		{
			get
			{
				if (_searchManager == null)
					_searchManager = new OneByOneSearchManager(this);
				return _searchManager;
			}
		}
		public override string StoreCaption
		{
			get
			{
				if (_dispatcher.Mode == SearchMode.Any)
					return LanguageBundle.GetString("OneByOneStore.Search");
				else
					return LanguageBundle.GetString("OneByOneStore.Update");
			}
		}
		/// <summary>
		/// Picks one of four texts from two flags: search mode Any versus update, and whether
		/// person searches are allowed.
		/// </summary>
		public override string StoreDescription
		{
			get
			{
				if (_dispatcher.Mode == SearchMode.Any)
				{
					if (this._dispatcher.AllowPersonSearches)
						return LanguageBundle.GetString("OneByOneStore.SearchCompanyPerson");
					else
						return LanguageBundle.GetString("OneByOneStore.SearchCompany");
				}
				else if (this._dispatcher.AllowPersonSearches)
					return LanguageBundle.GetString("OneByOneStore.UpdateCompanyPerson");
				else
					return LanguageBundle.GetString("OneByOneStore.UpdateCompany");
			}
		}

		/// <summary>
		/// Gets the LDInspektion Online configuration.
		/// </summary>
		/// <value>The configuration.</value>
		public ParConfig Config
		{
			get { return _config; }
		}
		#endregion
		#region Helper methods
		/// <summary>
		/// Imports deep copies into the cache document, because nodes owned by another XmlDocument
		/// can't be appended directly. Records already present by key are skipped.
		/// </summary>
		private void AddRecords(XmlRecords<BipXmlRecord> records)
		{
			foreach (BipXmlRecord record in records)
			{
				if (!RecordExists(record))
				{
					XmlNode parRecord = _parRecords.ImportNode(record.Node, true);
					if (parRecord != null)
						_parRecords.DocumentElement.AppendChild(parRecord);
				}
			}
		}
		private bool RecordExists(BipXmlRecord record)
		{
			String XpathExpression = String.Empty;

			if (record.Type == TableType.Company)
				XpathExpression = String.Format("/records/company[@field-45=\"{0}\"]", record.GetValue("field-45", String.Empty));
			else if (record.Type == TableType.Person)
				XpathExpression = String.Format("/records/person[@field-30=\"{0}\"]", record.GetValue("field-30", String.Empty));
			else
				throw new Exception("Invalid arg");

			return _parRecords.SelectNodes(XpathExpression).Count > 0;
		}
		#endregion
		#region Overridden methods
		/// <summary>
		/// Stores the counterpart record's Id as the client record's BipId. Both casts assume these
		/// concrete record types.
		/// </summary>
		protected override void AfterUpdateRecord(List<DataFieldPair> fieldPairs, XmlRecord sourceRecord, XmlRecord targetRecord)
		{
			(targetRecord as ClientXmlRecord).BipId = (sourceRecord as ParXmlRecord).Id;
		}
		/// <summary>
		/// A null parent means the record is bought as a company. Otherwise it is bought as a
		/// person under that parent company.
		/// </summary>
		protected override void BuyAndUpdateBipRecord(BipXmlRecord bipRecord, BipXmlRecord parentBipRecord)
		{
			OneByOneRequest request = new OneByOneRequest(_config, this.Dispatcher.Client);
			if (parentBipRecord == null)
			{
				request.BuyCompany(bipRecord);
				return;
			}

			request.BuyPerson(parentBipRecord, bipRecord);
		}
		/// <summary>
		/// A person needs a parent that is a client company. The dispatcher's returned XML must
		/// hold exactly one matching company or person node anywhere in the document, or this
		/// throws with the count found.
		/// </summary>
		protected override CrmXmlRecord CreateRecord(BipXmlRecord bipRecord, CrmXmlRecord parentRecord)
		{
			XmlNodeList CreatedCrmRecordList = null;
			if (bipRecord.Type == TableType.Person)
			{
				if (parentRecord == null || parentRecord.Type != TableType.Company)
					throw new Exception("A client company record is required to create a client person record.");

				CreatedCrmRecordList = XmlUtility.SelectNodes(this._dispatcher.CreatePerson(parentRecord.Id, bipRecord.Id), "//person");
			}
			else
				CreatedCrmRecordList = XmlUtility.SelectNodes(this._dispatcher.CreateCompany(bipRecord.Id), "//company");

			if (CreatedCrmRecordList.Count != 1)
				throw new Exception(String.Format("The dispatcher created [{0}] number of records of type [{1}]. Exactly [1] was expected.", CreatedCrmRecordList.Count.ToString(), bipRecord.Type.ToString().ToLower()));

			ClientXmlRecord CreatedRecord = new ClientXmlRecord(bipRecord.Type, CreatedCrmRecordList[0], this._config);

			// The id field of the created record should contain the counterpart's id.
			CreatedRecord.SetValueDiscreet("sys__parid", bipRecord.Id);
			return CreatedRecord;
		}
		/// <summary>
		/// Works only from the cache. The person's field-45 must match a company added by an
		/// earlier search, otherwise this throws.
		/// </summary>
		protected override BipXmlRecord GetCompanyRecord(BipXmlRecord record)
		{
			if (record == null || record.Type != TableType.Person)
				throw new Exception("Invalid arg");

			XmlNode ParRecordNode = _parRecords.SelectSingleNode(String.Format("/records/company[@field-45=\"{0}\"]", record.GetValue("field-45", String.Empty)));
			if (ParRecordNode == null)
				throw new Exception(String.Format("There is no company record where [field-45] = \"{0}\".", record.GetValue("field-45", String.Empty)));

			return new ParXmlRecord(ParRecordNode, TableType.Company, this._dispatcher.Client);
		}
		/// <summary>
		/// Builds one pair per input field, mapping the field to its own name. It leaves out the
		/// field whose name matches GetParField for the table, compared ignoring case.
		/// </summary>
		protected override List<DataFieldPair> GetDataFields(TableType tableType)
		{
			List<DataFieldPair> pairs = new List<DataFieldPair>();
			foreach (ParField field in this.Config.GetInputFields(tableType))
			{
				if (String.Compare(field.Name, Config.GetParField(tableType), true) != 0)
					pairs.Add(new DataFieldPair(field, field.Name));
			}
			return pairs;
		}

		/// <summary>
		/// Returns client records that may match the cart item and never returns null. An empty
		/// collection means no candidates.
		/// </summary>
		protected override XmlRecords<CrmXmlRecord> QueryForCrmRecords(CartItem item)
		{
			XmlRecords<CrmXmlRecord> CrmRecords = null;
			XmlDocument doc = null;
            XmlNodeList nodes = null;

			StringCollection ExcludedIds = new StringCollection();
			String HttpResponse = String.Empty;

			XmlDocument x = new XmlDocument();
			x.LoadXml("<?xml version=\"1.0\" encoding=\"utf-16\"?><conditions/>");

			XmlElement ParCondition = x.CreateElement("condition");
			x.DocumentElement.AppendChild(ParCondition);

			// The company condition carries the counterpart id plus field-46 as the name.
			if (item.Type == TableType.Company)
			{
				foreach (CartItem companyItem in _cartItems.Values)
				{
					// Avoid duplicates by excluding ids from records that are already
					// established to correspond to the current record.
					if (companyItem.CrmRecord != null)
						ExcludedIds.Add(companyItem.CrmRecord.Id);
				}

				ParCondition.SetAttribute("sys__parid", item.BipId);
				ParCondition.SetAttribute("sys__name", item.BipRecord.GetValue("field-46", String.Empty));
				HttpResponse = this._dispatcher.GetRecords(item.Type, x.OuterXml);
				if (!String.IsNullOrEmpty(HttpResponse))
				{
					ClientLog.DataDump(HttpResponse, "CRM_CompanyRecords.xml", false);
					doc = new XmlDocument();
					doc.LoadXml(HttpResponse);
				}
			}
			else if (item.BipRecord.Type == TableType.Person)
			{
				CartItem companyCartItem = _cartItems[item.ParentBipId];
				if (!String.IsNullOrEmpty(companyCartItem.CrmId))
				{
					foreach (CartItem companyItem in _cartItems.Values)
					{
						if (companyItem.CrmRecord != null)
						{
							foreach (CartItem personItem in companyItem.Children.Values)
							{
								// Avoid duplicates by excluding ids from records that are already
								// established to correspond to the current record.
								if (personItem.CrmRecord != null)
									ExcludedIds.Add(personItem.CrmRecord.Id);
							}
						}
					}

					ParCondition.SetAttribute("sys__parid", item.BipId);
					ParCondition.SetAttribute("sys__fname", item.BipRecord.GetValue("field-4", String.Empty));
					ParCondition.SetAttribute("sys__ename", item.BipRecord.GetValue("field-5", String.Empty));
					ParCondition.SetAttribute("sys__companyid", companyCartItem.CrmId);
					HttpResponse = this._dispatcher.GetRecords(item.Type, x.OuterXml);
					if (!String.IsNullOrEmpty(HttpResponse))
					{
						ClientLog.DataDump(HttpResponse, "CRM_PersonRecords.xml", false);
						doc = new XmlDocument();
						doc.LoadXml(HttpResponse);
					}
				}
			}

			if (doc != null)
			{
				// Records already tagged with this counterpart id win. Only when there are none
				// does it fall back to untagged records (empty sys__parid), except for company
				// searches in Any mode, which then get no candidates. For example, in update mode,
				// company BipId 7 with no record tagged 7 yields every untagged company in the
				// response.
				nodes = doc.SelectNodes(String.Format("//{0}[@sys__parid='{1}']", item.Type.ToString().ToLower(), item.BipId));
				if (nodes.Count == 0)
				{
					if (this._dispatcher.Mode != SearchMode.Any || item.Type != TableType.Company)
						nodes = doc.SelectNodes(String.Format("//{0}[@sys__parid='']", item.Type.ToString().ToLower()));
				}

				if (nodes != null && nodes.Count > 0)
				{
					foreach (XmlNode node in nodes)
					{
						// Compares the response's sys__id attribute against the ids gathered
						// above.
						if (! ExcludedIds.Contains((node as XmlElement).GetAttribute("sys__id")))
						{
							if (CrmRecords == null)
								CrmRecords = new XmlRecords<CrmXmlRecord>(item.Type);

							CrmRecords.Add(new ClientXmlRecord(item.Type, node, this.Config));
						}
					}
				}
			}

			if (CrmRecords == null)
				return new XmlRecords<CrmXmlRecord>(item.Type);

			return CrmRecords;
		}

		/// <summary>
		/// True when the dispatcher reports at least one invalid record among the cached CRM
		/// records.
		/// </summary>
		public override bool HandleIncorrectlySavedRecords()
		{
			bool retval = false;
			if (_dispatcher.HandleInvalidRecords(this.CachedCrmRecords).Count > 0)
				retval = true;

			return retval;
		}

		/// <summary>
		/// Empty when the company isn't in the cart. Otherwise returns its cart children sorted by
		/// field-4 then field-5.
		/// </summary>
		public override XmlRecords<BipXmlRecord> GetPersonsFromCart(BipXmlRecord companyRecord)
		{
			XmlRecords<BipXmlRecord> personRecords = new XmlRecords<BipXmlRecord>(TableType.Person);
			if (_cartItems.ContainsKey(companyRecord.Id))
			{
				CartItem companyItem = _cartItems[companyRecord.Id];
				foreach (CartItem personItem in companyItem.Children.Values)
				{
					personRecords.Add(personItem.BipRecord);
				}
				if (personRecords.Count > 0)
				{
					XmlRecordComparer<BipXmlRecord> comparer = new XmlRecordComparer<BipXmlRecord>(new string[] { "field-4", "field-5" });
					personRecords.Sort(comparer);
				}
			}
			return personRecords;
		}
        protected internal int TotalNumberOfHitsInLastCompanySearch { get; set; }

		/// <summary>
		/// Each call replaces _lastCompanySearchRecords, copies the request's hit total, and adds
		/// new results to the cache so later person and company lookups can find them.
		/// </summary>
		public override XmlRecords<BipXmlRecord> SearchForCompanies()
		{
			_lastCompanySearchRecords = new XmlRecords<BipXmlRecord>(TableType.Company);

			OneByOneRequest request = new OneByOneRequest(_config, this.Dispatcher.Client);
			request.SearchCompanies(_dispatcher.Client, _lastCompanySearchRecords, _searchManager);

            TotalNumberOfHitsInLastCompanySearch = request.TotalNumberOfHitsInLastCompanySearch;

			if (_lastCompanySearchRecords.Count > 0)
				AddRecords(_lastCompanySearchRecords);

			return _lastCompanySearchRecords;
		}

		public override XmlRecords<BipXmlRecord> SearchForPersons(BipXmlRecord companyRecord)
		{
			if (companyRecord == null || companyRecord.Type != TableType.Company)
				throw new Exception("Invalid arg");

			if (!Config.OneByOneAllowSearchPerson)
				throw new Exception("Current configuration does not allow search for contact persons.");

			XmlRecords<BipXmlRecord> personRecords = new XmlRecords<BipXmlRecord>(TableType.Person);

			// The cache is checked first, and the counterpart is queried only when no cached
			// person shares the company's field-45. Persons fetched once are therefore not fetched
			// again.
			XmlNodeList ParRecordNodes = _parRecords.SelectNodes(String.Format("/records/person[@field-45=\"{0}\"]", companyRecord.GetValue("field-45", string.Empty)));
			foreach (XmlNode node in ParRecordNodes)
				personRecords.Add(new ParXmlRecord(node, TableType.Person, _dispatcher.Client));

			if (personRecords.Count == 0)
			{
				OneByOneRequest request = new OneByOneRequest(_config, this.Dispatcher.Client);
				request.SearchPersons(_dispatcher.Client, companyRecord, personRecords);

				if (personRecords.Count > 0)
					AddRecords(personRecords);
			}

			// Sorted by field-4 then field-5, the same order GetPersonsFromCart uses.
			if (personRecords.Count > 0)
			{
				XmlRecordComparer<BipXmlRecord> comparer = new XmlRecordComparer<BipXmlRecord>(new string[] { "field-4", "field-5" });
				personRecords.Sort(comparer);
			}

			return personRecords;
		}
		#endregion
	}
	internal class OneByOneUnauthorizedException : Exception
	{
		public OneByOneUnauthorizedException(string message)
			: base(message)
		{
		}
		public OneByOneUnauthorizedException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
