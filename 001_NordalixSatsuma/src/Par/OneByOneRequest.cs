/*
 * Talks to a remote service over XML and turns its answers into the program's own record elements.
 * Each public operation builds a request URL from the ParConfig, fetches and parses it through
 * GetResponseDocument, then maps the nodes into `company` or `person` elements whose values sit in
 * numbered `field-N` attributes. CreateRecord picks the record kind and writes a metadata child.
 * TransformCompany and TransformPerson then read that metadata's `complete` flag to choose between
 * the detailed block mapping and the shorter hit-list mapping. Request settings live on the
 * inherited WebRequest state, so every fetch sets them again before it sends.
 */
namespace Nordalix.Satsuma.Par
{
    using System;
    using System.Collections.Specialized;
    using System.Globalization;
    using System.Linq;
    using System.Xml;
    using Nordalix.Satsuma.Client;
    using Nordalix.Satsuma.Data;
    using Nordalix.Satsuma.Utility;
    using Nordalix.Satsuma.Utility.Core;

    using Microsoft.JScript;

    /// <summary>
    /// Inherits the request plumbing used in GetResponseDocument: Address, Method, SetCredentials,
    /// SetProxy and GetResponseXml.
    /// </summary>
    public class OneByOneRequest : WebRequest
    {
        /// <summary>
        /// Holds the endpoint URLs, credentials, proxy settings and hit limit read by every
        /// request; the constructor does not null-check it, so a null config fails on first use.
        /// </summary>
        private readonly ParConfig _config;
        /// <summary>
        /// Application name inserted into the localized error messages built in
        /// GetResponseDocument; the constructor always overwrites the initializer.
        /// </summary>
        private readonly string _source = string.Empty;

        /// <summary>
        /// With a null client the messages fall back to the literal "OneByOne"; otherwise they use
        /// client.SourceApplicationName.
        /// </summary>
        public OneByOneRequest(ParConfig config, IClient client)
        {
            _config = config;
            _source = client != null ? client.SourceApplicationName : "OneByOne";
        }

        /// <summary>
        /// Set only by the private company search, and only when that search returns at least one
        /// hit; an empty search leaves the previous total in place.
        /// </summary>
        internal int TotalNumberOfHitsInLastCompanySearch { get; set; }

        /// <summary>
        /// Appends "&amp;name=value" with the value passed through the JScript escape function. For
        /// example, url "X?maxSize=20", name "worksiteId", value "a b" gives
        /// "X?maxSize=20&amp;worksiteId=a%20b".
        /// </summary>
        private string AddUrlParameter(string url, string name, string value)
        {
            // A null or empty name or value leaves the URL unchanged, so an optional filter drops
            // out without a dangling parameter.
            if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(value))
            {
                return string.Format("{0}&{1}={2}", url, name, GlobalObject.escape(value));
            }
            return url;
        }

        /// <summary>
        /// Fetches the full worksite block for a record found earlier and rewrites that record in
        /// place with the detailed field mapping; request and parse errors propagate to the caller
        /// after the finally block has logged a failure.
        /// </summary>
        public void BuyCompany(BipXmlRecord record)
        {
            XmlElement companyBlock = null;
            // The parameter is joined straight onto the configured URL with no separator or
            // escaping, so that URL must end where a parameter can follow. If it ends in "?" and
            // the Id is 42, the result is that URL followed by "worksiteId=42".
            var url = string.Format("{0}{1}={2}", _config.OneByOneCompanyUrl, "worksiteId", record.Id);
            try
            {
                var xmlDoc = GetResponseDocument(url);
                companyBlock = xmlDoc.DocumentElement;
                ClientLog.DataDump(xmlDoc, "PAR_WorksiteBlock.xml");

                if (companyBlock == null)
                {
                    return;
                }

                // The flags must be set before TransformCompany runs, because it reads
                // metadata/@complete to choose the block mapping; a record without a metadata
                // child keeps its old flag and may get the short hit-list mapping instead.
                var metaNode = record.Node.SelectSingleNode("./metadata");
                if (metaNode != null)
                {
                    XmlUtility.SetAttribute(metaNode, "complete", "1");
                    XmlUtility.SetAttribute(metaNode, "subscribed", "1");
                }

                // TransformCompany returns the same element it was given, so this assignment keeps
                // record.Node pointing at the now-enriched element.
                record.Node = TransformCompany(record.Node as XmlElement, companyBlock);
                ClientLog.DataDump(record.Node.OwnerDocument, "PAR_WorksiteRecord.xml");
            }
            finally
            {
                // companyBlock stays null whenever the fetch or parse threw, so the finally block
                // logs a failure even when an exception is on its way out.
                Log.InfoFormat(
                    companyBlock != null ? "Successfully purchased company. [url={0}]" : "Failed to purchase company. [url={0}]",
                    url);
            }
        }

        /// <summary>
        /// Same flow as BuyCompany but for a contact: the parent's attributes are copied onto the
        /// person before the person's own fields are written, so parentRecord and its Node must not
        /// be null.
        /// </summary>
        public void BuyPerson(BipXmlRecord parentRecord, BipXmlRecord record)
        {
            XmlElement personBlock = null;
            // As in BuyCompany, the contact id is appended raw with no separator, so the
            // configured person URL must already end where a parameter can follow.
            var url = string.Format("{0}{1}={2}", _config.OneByOnePersonUrl, "contactId", record.Id);
            try
            {
                var xmlDoc = GetResponseDocument(url);
                personBlock = xmlDoc.DocumentElement;
                ClientLog.DataDump(xmlDoc, "PAR_ContactBlock.xml");

                if (personBlock == null)
                {
                    return;
                }

                var metaNode = record.Node.SelectSingleNode("./metadata");
                if (metaNode != null)
                {
                    XmlUtility.SetAttribute(metaNode, "complete", "1");
                    XmlUtility.SetAttribute(metaNode, "subscribed", "1");
                }

                // The return value is ignored here because TransformPerson fills record.Node
                // itself.
                TransformPerson(record.Node as XmlElement, parentRecord.Node, personBlock);
                ClientLog.DataDump(record.Node.OwnerDocument, "PAR_ContactRecord.xml");
            }
            finally
            {
                Log.InfoFormat(
                    personBlock != null ? "Successfully purchased contact person. [url={0}]" : "Failed to purchase contact person. [url={0}]",
                    url);
            }
        }

        /// <summary>
        /// Chooses the record kind from the XML element name and creates an empty `company` or
        /// `person` element carrying a metadata child. Detail blocks are marked complete; search
        /// hits are not. Any other node returns null and appends nothing.
        /// </summary>
        private XmlElement CreateRecord(XmlDocument xmlRecords, XmlNode data)
        {
            XmlElement record = null;
            var tableType = TableType.None;
            var complete = false;
            var subscribed = false;
            var numberOfPersons = 0;

            // Matching is case-insensitive, so "WorksiteBlock" and "worksiteblock" are treated
            // alike.
            switch (data.Name.ToLower())
            {
                case "contactblock":
                    tableType = TableType.Person;
                    complete = true;
                    break;
                case "worksiteblock":
                    tableType = TableType.Company;
                    complete = true;
                    break;
                // A Hit's kind comes from its parent result list; a Hit with no parent, or under
                // any other parent name, stays TableType.None and yields null.
                case "hit":
                    if (data.ParentNode != null)
                    {
                        switch (data.ParentNode.Name.ToLower())
                        {
                            case "contactsearchresult":
                            case "contactsearchresult1":
                                tableType = TableType.Person;
                                break;
                            case "worksitesearchresult":
                                tableType = TableType.Company;
                                // Only company hits carry a person count; a missing
                                // NumberOfContacts gives the default 0.
                                numberOfPersons = XmlUtility.GetNodeValue(data, "./NumberOfContacts", 0);
                                XmlUtility.GetNodeValue(data, "./HitsTotal", 0);
                                break;
                        }
                    }

                    break;
            }

            if (tableType == TableType.None)
            {
                return null;
            }

            // Only a Subscribed value equal to "true", in any letter case, counts as subscribed; a
            // missing node or any other text gives "0".
            subscribed = string.Compare(XmlUtility.GetNodeValue(data, "./Subscribed"), "true", StringComparison.OrdinalIgnoreCase) == 0;
            // The element name is the enum member name in lower case, so TableType.Person becomes
            // "person". The element is attached to the records root when one exists, before it is
            // filled.
            record = xmlRecords.CreateElement(tableType.ToString().ToLower());
            if (xmlRecords.DocumentElement != null)
            {
                xmlRecords.DocumentElement.AppendChild(record);
            }

            // Example: a Hit under WorksiteSearchResult with NumberOfContacts 3 and Subscribed
            // "True" gives a company element whose metadata has complete "0", subscribed "1" and
            // numberofpersons "3". The invariant culture keeps the count free of locale digit
            // grouping.
            var metadata = xmlRecords.CreateElement("metadata");
            metadata.SetAttribute("complete", complete ? "1" : "0");
            metadata.SetAttribute("subscribed", subscribed ? "1" : "0");
            metadata.SetAttribute("numberofpersons", numberOfPersons.ToString(CultureInfo.InvariantCulture));
            record.AppendChild(metadata);

            return record;
        }

        /// <summary>
        /// Runs every server call: it sets the inherited request state to a POST at the given URL
        /// with the configured credentials, fetches the response text and parses it. Any failure
        /// comes out as one of two localized exceptions.
        /// </summary>
        private XmlDocument GetResponseDocument(string url)
        {
            XmlDocument xmlDocument;

            try
            {
                // Address, method, credentials and proxy are instance state shared by all calls,
                // so they are set again here on every request.
                Address = url;
                Method = "POST";
                SetCredentials(_config.OneByOneUsername, _config.OneByOnePassword);
                // An empty proxy address means no proxy is configured here; the property must not
                // be null, or Length throws inside the try and is reported as a server error.
                if (_config.OneByOneProxyAddress.Length > 0)
                {
                    SetProxy(_config.OneByOneProxyAddress, _config.OneByOneProxyUsername, _config.OneByOneProxyPassword);
                }

                xmlDocument = new XmlDocument();
                // Malformed response text also lands in the catch below, so a parse error is
                // reported the same way as a transport error.
                xmlDocument.LoadXml(GetResponseXml());
            }
            catch (Exception ex)
            {
                // A 401 is recognised only by the text "(401) unauthorized" in the exception
                // message, compared in lower case; it becomes OneByOneUnauthorizedException with
                // the original as inner exception.
                if (ex.Message.ToLower().Contains("(401) unauthorized"))
                {
                    throw new OneByOneUnauthorizedException(LanguageBundle.GetString("OneByOneRequest.Unauthorized", _source), ex);
                }

                // Every other failure is rethrown as a plain Exception whose localized text
                // includes the source name and the original message; only that message is carried
                // over.
                throw new Exception(LanguageBundle.GetString("OneByOneRequest.ServerException", _source, ex.Message));
            }

            return xmlDocument;
        }

        /// <summary>
        /// Fetches the user configuration document from its own configured URL and returns it
        /// unchanged after a debug dump.
        /// </summary>
        public XmlDocument GetUserConfig()
        {
            var xmlDocument = GetResponseDocument(_config.OneByOneUserConfigUrl);
            ClientLog.DebugDump(xmlDocument, "PAR_UserConfig.xml");
            return xmlDocument;
        }

        /// <summary>
        /// Asks the server which ids relate to the given PAR id and returns them with any "1:"
        /// prefix removed. A null or empty input returns an empty list without a request.
        /// </summary>
        public StringCollection QueryUnsubscribe(string parid)
        {
            var list = new StringCollection();

            if (string.IsNullOrEmpty(parid))
            {
                return list;
            }

            // A bare id gets the "1:" prefix, so "12345" is sent as "1:12345"; an id that already
            // contains a colon is sent as is.
            if (parid.IndexOf(":", StringComparison.Ordinal) < 0)
            {
                parid = string.Format("1:{0}", parid);
            }

            var url = string.Format("{0}{1}={2}", _config.OneByOneQueryUnsubscribeUrl, "parId", parid);
            Log.InfoFormat("Unsubscribe [url={0}]", url);

            // Every `id` element anywhere in the response is collected, whatever its depth.
            var idNodeList = GetResponseDocument(url).SelectNodes("//id");
            if (idNodeList == null)
            {
                return list;
            }

            foreach (XmlNode idNode in idNodeList)
            {
                var id = idNode.InnerText;
                // The prefix is stripped only when the colon is not the first character and the
                // part before it is "1": "1:678" becomes "678", "2:678" stays whole, and ":678" is
                // kept unchanged.
                if (id.IndexOf(":", StringComparison.Ordinal) > 0)
                {
                    var ids = idNode.InnerText.Split(':');
                    if (ids.Length > 1 && string.Compare(ids[0], "1", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        id = ids[1];
                    }
                }

                // Empty id elements are skipped, so the list never holds empty strings.
                if (!string.IsNullOrEmpty(id))
                {
                    list.Add(id);
                }
            }

            return list;
        }

        /// <summary>
        /// Runs a search in stages and stops at the first stage that returns hits. It first tries
        /// all criteria together; if that finds nothing and the searcher has no BipId, it falls
        /// back to company number, then phone, then company name.
        /// </summary>
        public void SearchCompanies(IClient client, XmlRecords<BipXmlRecord> records, OneByOneSearchManager searcher)
        {
            if (records == null)
            {
                throw new Exception("Invalid argument.");
            }

            // A non-empty BipId ends the search after the first stage even when it found no hits.
            var numberOfHits = this.SearchCompanies(client, records, searcher, OneByOneSearchPriority.All);
            if ((numberOfHits > 0) || !string.IsNullOrEmpty(searcher.BipId))
            {
                return;
            }

            // Each fallback stage runs only while the previous one returned zero; a stage the
            // searcher cannot build parameters for also counts as zero and moves on.
            numberOfHits = this.SearchCompanies(client, records, searcher, OneByOneSearchPriority.CompanyNumber);
            if (numberOfHits <= 0)
            {
                numberOfHits = this.SearchCompanies(client, records, searcher, OneByOneSearchPriority.Phone);
            }

            if (numberOfHits <= 0)
            {
                this.SearchCompanies(client, records, searcher, OneByOneSearchPriority.CompanyName);
            }
        }

        /// <summary>
        /// Runs one company search at the given priority and appends new records to the collection.
        /// It returns the number of Hit nodes in the response, which can be more than the number of
        /// records actually added once duplicates are dropped.
        /// </summary>
        private int SearchCompanies(IClient client, XmlRecords<BipXmlRecord> records, OneByOneSearchManager searcher, OneByOneSearchPriority priority)
        {
            var numberOfHits = 0;
            // The hit limit is the first parameter; the searcher then appends its criteria through
            // the ref argument.
            var url = string.Format("{0}{1}={2}", _config.OneByOneCompanySearchUrl, "maxSize", _config.MaxNumberOfHits);
            // When the searcher has nothing to send for this priority, no request is made and 0 is
            // returned.
            if (!searcher.AddParametersToUrl(priority, ref url))
            {
                return numberOfHits;
            }

            try
            {
                var xmlDocument = GetResponseDocument(url);
                if (xmlDocument == null || xmlDocument.DocumentElement == null)
                {
                    return numberOfHits;
                }

                ClientLog.DataDump(xmlDocument, "PAR_S-W-4.xml");

                var xmlRecords = new XmlDocument();
                xmlRecords.LoadXml("<?xml version=\"1.0\" encoding=\"utf-16\"?><records/>");
                // Hits are collected from anywhere in the response; each one's parent name later
                // decides its record kind in CreateRecord.
                var hitNodes = xmlDocument.SelectNodes("//Hit");
                if (hitNodes == null)
                {
                    return numberOfHits;
                }

                numberOfHits = hitNodes.Count;
                if (numberOfHits <= 0)
                {
                    return numberOfHits;
                }

                // int.Parse requires the first hit's parent to carry a numeric hitsTotal
                // attribute; otherwise it throws, and the finally block still logs the search.
                this.TotalNumberOfHitsInLastCompanySearch = int.Parse(XmlUtility.GetAttribute(hitNodes[0].ParentNode, "hitsTotal"));
                // The query is lazy, so each hit is transformed and checked with records.Contains
                // just before it is added. A hit that repeats one added earlier in the same
                // response is therefore filtered too, by whatever equality records.Contains uses.
                foreach (var record in hitNodes.Cast<XmlNode>().Select(node => new ParXmlRecord(this.TransformCompany(xmlRecords, node), records.Type, client)).Where(record => !records.Contains(record)))
                {
                    records.Add(record);
                }

                ClientLog.DataDump(xmlRecords, "PAR_S-W-4-Records.xml");
            }
            finally
            {
                Log.InfoFormat("Executed search for companies. [hits={0}, url={1}]", numberOfHits, url);
            }

            return numberOfHits;
        }

        /// <summary>
        /// Lists the contact persons under one company and appends new ones to the collection. It
        /// makes a single request with no fallback stages and does not touch
        /// TotalNumberOfHitsInLastCompanySearch.
        /// </summary>
        public void SearchPersons(IClient client, BipXmlRecord companyRecord, XmlRecords<BipXmlRecord> records)
        {
            var numberOfHits = 0;
            // The person limit is twice the company limit; with MaxNumberOfHits at 25, maxSize is
            // 50.
            var url = string.Format("{0}{1}={2}", _config.OneByOnePersonSearchUrl, "maxSize", _config.MaxNumberOfHits * 2);
            // Unlike the other URLs, the id here goes through AddUrlParameter, so it is escaped
            // and left out entirely when empty.
            url = this.AddUrlParameter(url, "worksiteId", companyRecord.Id);
            try
            {
                var xmlDocument = GetResponseDocument(url);
                // The dump happens before the null check, so an empty response is still logged.
                ClientLog.DataDump(xmlDocument, "PAR_S-C-1.xml");
                if (xmlDocument == null || xmlDocument.DocumentElement == null)
                {
                    return;
                }

                var xmlRecords = new XmlDocument();
                xmlRecords.LoadXml("<?xml version=\"1.0\" encoding=\"utf-16\"?><records/>");
                var hitNodes = xmlDocument.SelectNodes("//Hit");
                if (hitNodes == null)
                {
                    return;
                }

                numberOfHits = hitNodes.Count;
                if (numberOfHits <= 0)
                {
                    return;
                }

                // Each person record first receives the company record's non-empty attributes,
                // then its own; duplicates are filtered lazily as in the company search.
                foreach (var record in hitNodes.Cast<XmlNode>().Select(node => new ParXmlRecord(this.TransformPerson(xmlRecords, companyRecord.Node, node), records.Type, client)).Where(record => !records.Contains(record)))
                {
                    records.Add(record);
                }

                ClientLog.DataDump(xmlRecords, "PAR_S-C-1-Records.xml");
            }
            finally
            {
                Log.InfoFormat("Executed search for contact persons. [hits={0}, url={1}]", numberOfHits, url);
            }
        }

        /// <summary>
        /// Creates the record element with CreateRecord, which decides its kind and completeness,
        /// then fills it.
        /// </summary>
        public XmlElement TransformCompany(XmlDocument xmlRecords, XmlNode data)
        {
            return TransformCompany(CreateRecord(xmlRecords, data), data);
        }

        /// <summary>
        /// Writes the company's `field-N` attributes onto the given element and returns that same
        /// element. Both branches use the same field numbers for the same meaning, so field-46
        /// holds the name whether it came from a detail block or from a hit.
        /// </summary>
        public XmlElement TransformCompany(XmlElement xmlRecord, XmlNode data)
        {
            // A missing complete attribute reads as 0 and selects the hit-list branch. In the
            // block branch the "//" paths search the whole document that holds data and take the
            // first match anywhere in it, not only beneath data.
            if (XmlUtility.GetNodeValue(xmlRecord, "./metadata/@complete", 0) != 0)
            {
                // Blockvy
                xmlRecord.SetAttribute("field-6", XmlUtility.GetNodeValue(data, "//BlockPlusCommunication/Email"));
                xmlRecord.SetAttribute("field-12", XmlUtility.GetNodeValue(data, "//BlockBaseWorksite/Department"));
                xmlRecord.SetAttribute("field-13", XmlUtility.GetNodeValue(data, "//BlockBaseWorksite/PostalAddress/Co"));
                xmlRecord.SetAttribute("field-14", XmlUtility.GetNodeValue(data, "//BlockBaseWorksite/PostalAddress/VillageAddress"));
                xmlRecord.SetAttribute("field-15", XmlUtility.GetNodeValue(data, "//BlockBaseWorksite/PostalAddress/Address"));
                xmlRecord.SetAttribute("field-16", XmlUtility.GetNodeValue(data, "//BlockBaseWorksite/PostalAddress/Zipcode"));
                xmlRecord.SetAttribute("field-17", XmlUtility.GetNodeValue(data, "//BlockBaseWorksite/PostalAddress/City"));
                xmlRecord.SetAttribute("field-19", XmlUtility.GetNodeValue(data, "//BlockBaseWorksite/@dbId"));
                xmlRecord.SetAttribute("field-25", XmlUtility.GetNodeValue(data, "//BlockBaseWorksite/Status/Code"));
                xmlRecord.SetAttribute("field-26", XmlUtility.GetNodeValue(data, "//BlockBaseWorksite/Status/Text"));
                xmlRecord.SetAttribute("field-44", XmlUtility.GetNodeValue(data, "//BlockBaseWorksite/@systemId"));
                xmlRecord.SetAttribute("field-45", XmlUtility.GetNodeValue(data, "//BlockBaseWorksite/@parId"));
                xmlRecord.SetAttribute("field-46", XmlUtility.GetNodeValue(data, "//BlockBaseWorksite/Name"));
                xmlRecord.SetAttribute("field-47", XmlUtility.GetNodeValue(data, "//BlockBaseCommunication/Phone"));
                xmlRecord.SetAttribute("field-48", XmlUtility.GetNodeValue(data, "//BlockCRMSize/NumberOfEmployees/Code"));
                xmlRecord.SetAttribute("field-49", XmlUtility.GetNodeValue(data, "//BlockCRMSize/NumberOfEmployees/Text"));
                xmlRecord.SetAttribute("field-50", XmlUtility.GetNodeValue(data, "//BlockCRMSize/CompanyNumberOfEmployees/Code"));
                xmlRecord.SetAttribute("field-51", XmlUtility.GetNodeValue(data, "//BlockCRMSize/CompanyNumberOfEmployees/Text"));
                xmlRecord.SetAttribute("field-52", XmlUtility.GetNodeValue(data, "//BlockBaseCommunication/VisitAddress/Co"));
                xmlRecord.SetAttribute("field-53", XmlUtility.GetNodeValue(data, "//BlockBaseCommunication/VisitAddress/VillageAddress"));
                xmlRecord.SetAttribute("field-54", XmlUtility.GetNodeValue(data, "//BlockBaseCommunication/VisitAddress/Address"));
                xmlRecord.SetAttribute("field-55", XmlUtility.GetNodeValue(data, "//BlockBaseCommunication/VisitAddress/Zipcode"));
                xmlRecord.SetAttribute("field-56", XmlUtility.GetNodeValue(data, "//BlockBaseCommunication/VisitAddress/City"));
                xmlRecord.SetAttribute("field-57", XmlUtility.GetNodeValue(data, "//BlockCRMBusiness/MainBusiness/Code"));
                xmlRecord.SetAttribute("field-58", XmlUtility.GetNodeValue(data, "//BlockCRMBusiness/MainBusiness/Text"));
                xmlRecord.SetAttribute("field-66", XmlUtility.GetNodeValue(data, "//BlockCRMOrganization/CompanyNumber"));
                xmlRecord.SetAttribute("field-67", XmlUtility.GetNodeValue(data, "//BlockCRMOrganization/VatNo"));
                xmlRecord.SetAttribute("field-68", XmlUtility.GetNodeValue(data, "//BlockCRMOrganization/LegalName"));
                xmlRecord.SetAttribute("field-69", XmlUtility.GetNodeValue(data, "//BlockCRMOrganization/LegalForm/Code"));
                xmlRecord.SetAttribute("field-70", XmlUtility.GetNodeValue(data, "//BlockCRMOrganization/LegalForm/Text"));
                xmlRecord.SetAttribute("field-71", XmlUtility.GetNodeValue(data, "//BlockBaseCommunication/Fax"));
                xmlRecord.SetAttribute("field-72", XmlUtility.GetNodeValue(data, "//BlockCRMEconomy/ShareCapital/Value"));
                xmlRecord.SetAttribute("field-73", XmlUtility.GetNodeValue(data, "//BlockCRMEconomy/Turnover/Value"));
                xmlRecord.SetAttribute("field-74", XmlUtility.GetNodeValue(data, "//BlockCRMEconomy/Turnover/Start"));
                xmlRecord.SetAttribute("field-75", XmlUtility.GetNodeValue(data, "//BlockCRMEconomy/Turnover/End"));
                xmlRecord.SetAttribute("field-76", XmlUtility.GetNodeValue(data, "//BlockCRMOrganization/WorksiteType/Code"));
                xmlRecord.SetAttribute("field-77", XmlUtility.GetNodeValue(data, "//BlockCRMOrganization/WorksiteType/Text"));
                xmlRecord.SetAttribute("field-78", XmlUtility.GetNodeValue(data, "//BlockCRMOrganization/CompanyType/Code"));
                xmlRecord.SetAttribute("field-79", XmlUtility.GetNodeValue(data, "//BlockCRMOrganization/CompanyType/Text"));
                xmlRecord.SetAttribute("field-80", XmlUtility.GetNodeValue(data, "//BlockCRMSize/CompanyNumberOfWorksites"));
                // field-81 and field-82 read the same MainBusiness nodes as field-57 and field-58,
                // so within one call both pairs hold equal values.
                xmlRecord.SetAttribute("field-81", XmlUtility.GetNodeValue(data, "//BlockCRMBusiness/MainBusiness/Code"));
                xmlRecord.SetAttribute("field-82", XmlUtility.GetNodeValue(data, "//BlockCRMBusiness/MainBusiness/Text"));
                xmlRecord.SetAttribute("field-83", XmlUtility.GetNodeValue(data, "//BlockCRMGeography/County/Code"));
                xmlRecord.SetAttribute("field-84", XmlUtility.GetNodeValue(data, "//BlockCRMGeography/County/Text"));
                xmlRecord.SetAttribute("field-85", XmlUtility.GetNodeValue(data, "//BlockCRMGeography/Municipality/Code"));
                xmlRecord.SetAttribute("field-86", XmlUtility.GetNodeValue(data, "//BlockCRMGeography/Municipality/Text"));
                xmlRecord.SetAttribute("field-87", XmlUtility.GetNodeValue(data, "//BlockCRMGeography/WorkforceRegion/Code"));
                xmlRecord.SetAttribute("field-88", XmlUtility.GetNodeValue(data, "//BlockCRMGeography/WorkforceRegion/Text"));
                xmlRecord.SetAttribute("field-89", XmlUtility.GetNodeValue(data, "//BlockCRMGeography/BrickCode/Code"));
                xmlRecord.SetAttribute("field-90", XmlUtility.GetNodeValue(data, "//BlockCRMGeography/BrickCode/Text"));
                // In this group the order is reversed: the odd field gets Text and the even one
                // gets Code, unlike the Code-then-Text pairs above.
                xmlRecord.SetAttribute("field-91", XmlUtility.GetNodeValue(data, "//BlockCRMSize/NumberOfOfficeEmployees/Text"));
                xmlRecord.SetAttribute("field-92", XmlUtility.GetNodeValue(data, "//BlockCRMSize/NumberOfOfficeEmployees/Code"));
                xmlRecord.SetAttribute("field-93", XmlUtility.GetNodeValue(data, "//BlockCRMSize/CompanyNumberOfOfficeEmployees/Text"));
                xmlRecord.SetAttribute("field-94", XmlUtility.GetNodeValue(data, "//BlockCRMSize/CompanyNumberOfOfficeEmployees/Code"));
                xmlRecord.SetAttribute("field-107", XmlUtility.GetNodeValue(data, "//BlockPlusCommunication/WWW"));
                xmlRecord.SetAttribute("field-108", XmlUtility.GetNodeValue(data, "//BlockCRMGroup/CompanyName"));
                xmlRecord.SetAttribute("field-109", XmlUtility.GetNodeValue(data, "//BlockCRMGroup/CompanyNumber"));
                xmlRecord.SetAttribute("field-201", XmlUtility.GetNodeValue(data, "//BlockBaseWorksite/PostalAddress/Country"));
                xmlRecord.SetAttribute("field-202", XmlUtility.GetNodeValue(data, "//BlockBaseCommunication/VisitAddress/Country"));
                xmlRecord.SetAttribute("field-205", XmlUtility.GetNodeValue(data, "//BlockCRMEconomy/ShareCapital/Code"));
                xmlRecord.SetAttribute("field-206", XmlUtility.GetNodeValue(data, "//BlockCRMEconomy/ShareCapital/Text"));
                xmlRecord.SetAttribute("field-207", XmlUtility.GetNodeValue(data, "//BlockCRMEconomy/ShareCapital/Start"));
                xmlRecord.SetAttribute("field-208", XmlUtility.GetNodeValue(data, "//BlockCRMEconomy/ShareCapital/End"));
                xmlRecord.SetAttribute("field-209", XmlUtility.GetNodeValue(data, "//BlockCRMEconomy/Turnover/Code"));
                xmlRecord.SetAttribute("field-210", XmlUtility.GetNodeValue(data, "//BlockCRMEconomy/Turnover/Text"));
                xmlRecord.SetAttribute("field-211", XmlUtility.GetNodeValue(data, "//BlockCRMBusiness/Zipcode"));
                xmlRecord.SetAttribute("field-212", XmlUtility.GetNodeValue(data, "//BlockCRMBusiness/City"));
                xmlRecord.SetAttribute("field-213", XmlUtility.GetNodeValue(data, "//BlockCRMBusiness/BrickCode/Country/Code"));
                xmlRecord.SetAttribute("field-214", XmlUtility.GetNodeValue(data, "//BlockCRMBusiness/BrickCode/Country/Text"));
                xmlRecord.SetAttribute("field-215", XmlUtility.GetNodeValue(data, "//BlockCRMGroup/Country"));
                xmlRecord.SetAttribute("field-216", XmlUtility.GetNodeValue(data, "//BlockCRMGroup/GroupParent/CompanyDbId"));
                xmlRecord.SetAttribute("field-217", XmlUtility.GetNodeValue(data, "//BlockCRMGroup/GroupParent/CompanyNumber"));
                xmlRecord.SetAttribute("field-218", XmlUtility.GetNodeValue(data, "//BlockCRMGroup/GroupParent/CompanyName"));
                xmlRecord.SetAttribute("field-219", XmlUtility.GetNodeValue(data, "//BlockCRMGroup/GroupParent/Country"));
                xmlRecord.SetAttribute("field-220", XmlUtility.GetNodeValue(data, "//BlockCRMOrganization/OfficialWorksiteNumber"));
                xmlRecord.SetAttribute("field-221", XmlUtility.GetNodeValue(data, "//TurnoverChange/Code"));
                xmlRecord.SetAttribute("field-222", XmlUtility.GetNodeValue(data, "//TurnoverChange/Text"));
                xmlRecord.SetAttribute("field-223", XmlUtility.GetNodeValue(data, "//TurnoverChange/Value"));
                xmlRecord.SetAttribute("field-224", XmlUtility.GetNodeValue(data, "//TurnoverChange/Start"));
                xmlRecord.SetAttribute("field-225", XmlUtility.GetNodeValue(data, "//TurnoverChange/End"));
                xmlRecord.SetAttribute("field-226", XmlUtility.GetNodeValue(data, "//BlockCRMGroup/dbId"));
                xmlRecord.SetAttribute("field-227", XmlUtility.GetNodeValue(data, "//Rating/CompanyNumber"));
                xmlRecord.SetAttribute("field-228", XmlUtility.GetNodeValue(data, "//Rating/Code"));
                xmlRecord.SetAttribute("field-229", XmlUtility.GetNodeValue(data, "//Rating/Text"));
                xmlRecord.SetAttribute("field-230", XmlUtility.GetNodeValue(data, "//Rating/Source"));
            }
            else
            {
                // Träfflista
                xmlRecord.SetAttribute("field-12", XmlUtility.GetNodeValue(data, "./Department"));
                // Hit-list paths are relative to the single Hit node, and the "@" paths read that
                // hit's own attributes.
                xmlRecord.SetAttribute("field-15", XmlUtility.GetNodeValue(data, "./PostalAddress"));
                xmlRecord.SetAttribute("field-16", XmlUtility.GetNodeValue(data, "./PostalZipcode"));
                xmlRecord.SetAttribute("field-17", XmlUtility.GetNodeValue(data, "./PostalCity"));
                xmlRecord.SetAttribute("field-19", XmlUtility.GetNodeValue(data, "@dbId"));
                xmlRecord.SetAttribute("field-25", XmlUtility.GetNodeValue(data, "./StatusCode"));
                xmlRecord.SetAttribute("field-26", XmlUtility.GetNodeValue(data, "./Status"));
                xmlRecord.SetAttribute("field-44", XmlUtility.GetNodeValue(data, "@systemId"));
                xmlRecord.SetAttribute("field-45", XmlUtility.GetNodeValue(data, "@parId"));
                xmlRecord.SetAttribute("field-46", XmlUtility.GetNodeValue(data, "./Name"));
                xmlRecord.SetAttribute("field-47", XmlUtility.GetNodeValue(data, "./Phone"));
                xmlRecord.SetAttribute("field-66", XmlUtility.GetNodeValue(data, "./CompanyNumber"));
                xmlRecord.SetAttribute("field-76", XmlUtility.GetNodeValue(data, "./TypeCode"));
                xmlRecord.SetAttribute("field-77", XmlUtility.GetNodeValue(data, "./Type"));
            }
            return xmlRecord;
        }

        /// <summary>
        /// Creates the record element through CreateRecord and then fills it together with the
        /// parent company's attributes.
        /// </summary>
        public XmlElement TransformPerson(XmlDocument xmlRecords, XmlNode parentRecord, XmlNode data)
        {
            return TransformPerson(CreateRecord(xmlRecords, data), parentRecord, data);
        }

        /// <summary>
        /// Copies the parent's attributes onto the person element and then writes the person's own
        /// `field-N` attributes, so shared numbers end up holding the person's value. For example,
        /// field-19 first holds the company dbId and is then replaced by the contact's WorksiteDbId
        /// in the block branch.
        /// </summary>
        public XmlElement TransformPerson(XmlElement xmlRecord, XmlNode parentRecord, XmlNode data)
        {
            // Only attributes are copied, not the parent's child elements, so the person keeps its
            // own metadata; empty parent values are skipped.
            if (parentRecord != null)
            {
                foreach (var attribute in parentRecord.Attributes.Cast<XmlAttribute>().Where(attribute => !string.IsNullOrEmpty(attribute.Value)))
                {
                    xmlRecord.SetAttribute(attribute.Name, attribute.Value);
                }
            }
            // The choice between block and hit-list mapping works as for companies: the person's
            // own metadata/@complete decides, and a missing flag means hit list.
            if (XmlUtility.GetNodeValue(xmlRecord, "./metadata/@complete", 0) != 0)
            {
                // Blockvy
                xmlRecord.SetAttribute("field-4", XmlUtility.GetNodeValue(data, "//BlockBaseContact/FirstName"));
                xmlRecord.SetAttribute("field-5", XmlUtility.GetNodeValue(data, "//BlockBaseContact/LastName"));
                xmlRecord.SetAttribute("field-7", XmlUtility.GetNodeValue(data, "//BlockCRMPosition/MainPosition/Code"));
                xmlRecord.SetAttribute("field-8", XmlUtility.GetNodeValue(data, "//BlockCRMPosition/MainPosition/Text"));
                xmlRecord.SetAttribute("field-9", XmlUtility.GetNodeValue(data, "//BlockBaseContact/Department"));
                xmlRecord.SetAttribute("field-18", XmlUtility.GetNodeValue(data, "//BlockBaseContact/PersonDbId"));
                xmlRecord.SetAttribute("field-19", XmlUtility.GetNodeValue(data, "//BlockBaseContact/WorksiteDbId"));
                xmlRecord.SetAttribute("field-20", XmlUtility.GetNodeValue(data, "//BlockBaseContact/@dbId"));
                xmlRecord.SetAttribute("field-21", XmlUtility.GetNodeValue(data, "//BlockBaseContact/PersonStatus/Code"));
                xmlRecord.SetAttribute("field-22", XmlUtility.GetNodeValue(data, "//BlockBaseContact/PersonStatus/Text"));
                xmlRecord.SetAttribute("field-23", XmlUtility.GetNodeValue(data, "//BlockBaseContact/Status/Code"));
                xmlRecord.SetAttribute("field-24", XmlUtility.GetNodeValue(data, "//BlockBaseContact/Status/Text"));
                xmlRecord.SetAttribute("field-30", XmlUtility.GetNodeValue(data, "//BlockBaseContact/@parId"));
                xmlRecord.SetAttribute("field-64", XmlUtility.GetNodeValue(data, "//BlockPlusCommunication/Email"));
                xmlRecord.SetAttribute("field-201", XmlUtility.GetNodeValue(data, "//BlockBaseCommunication/Fax"));
                xmlRecord.SetAttribute("field-203", XmlUtility.GetNodeValue(data, "//BlockBaseCommunication/Phone"));
                xmlRecord.SetAttribute("field-204", XmlUtility.GetNodeValue(data, "//BlockCRMPosition/Positions/position/Code"));
                xmlRecord.SetAttribute("field-205", XmlUtility.GetNodeValue(data, "//BlockCRMPosition/Positions/position/Text"));
                xmlRecord.SetAttribute("field-206", XmlUtility.GetNodeValue(data, "//BlockPlusCommunication/WWW"));
            }
            else
            {
                // Träfflista
                xmlRecord.SetAttribute("field-4", XmlUtility.GetNodeValue(data, "./FirstName"));
                xmlRecord.SetAttribute("field-5", XmlUtility.GetNodeValue(data, "./LastName"));
                // In a hit only the job title text is present, so field-7, the position code,
                // stays as copied from the parent or unset.
                xmlRecord.SetAttribute("field-8", XmlUtility.GetNodeValue(data, "./MainJobTitle"));
                xmlRecord.SetAttribute("field-20", XmlUtility.GetNodeValue(data, "@dbId"));
                xmlRecord.SetAttribute("field-24", XmlUtility.GetNodeValue(data, "./Status"));
                xmlRecord.SetAttribute("field-30", XmlUtility.GetNodeValue(data, "@parId"));
                xmlRecord.SetAttribute("field-44", XmlUtility.GetNodeValue(data, "@systemId"));
            }
            return xmlRecord;
        }

        /// <summary>
        /// Sends an unsubscribe request for the given PAR id. A null or empty id does nothing, and
        /// server failures surface as the exceptions raised by GetResponseDocument.
        /// </summary>
        public void Unsubscribe(string parid)
        {
            if (string.IsNullOrEmpty(parid))
            {
                return;
            }

            // Uses the same normalisation as QueryUnsubscribe: "12345" is sent as "1:12345".
            if (parid.IndexOf(":", StringComparison.Ordinal) < 0)
            {
                parid = string.Format("1:{0}", parid);
            }

            var url = string.Format("{0}{1}={2}", _config.OneByOneUnsubscribeUrl, "parId", parid);
            // The parsed response is discarded; only a failure to fetch or parse has any effect on
            // the caller.
            GetResponseDocument(url);
        }
    }
}
