/*
 * Imports batches of par records into the client database through an import dispatcher, either
 * updating or creating client records, or unregistering them. Update and Unregister split the
 * incoming records into batches. GetClientData turns each batch into an XML conditions document
 * and asks the dispatcher for the matching client records. Those records are changed through the
 * DataProcessor hooks overridden here and handed back to the dispatcher. RowTypeImportRules, built
 * from the first record's row type, decides which keys find client records and whether new ones
 * may be created. Running counts go to the worker's log document, and every dispatched record is
 * appended to UpdateLog.xml in the worker's process folder.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Xml;
using Nordalix.Satsuma.Client;
using Nordalix.Satsuma.Data;
using Nordalix.Satsuma.Utility;
using Nordalix.Satsuma.Utility.Core;

namespace Nordalix.Satsuma.Par.Core.Import
{

	/// <summary>
	/// Maps a row type letter to three lookup rules: whether the record's CrmId is matched against
	/// client sys__id, whether its par id is matched against sys__parid, and whether a missing
	/// client record may be created.
	/// </summary>
	class RowTypeImportRules
	{
		public RowTypeImportRules(string rowType)
		{
			// The type is upper-cased first so "p" and "P" get the same rules; a null rowType
			// throws here.
			RowType = rowType.ToUpper();
			switch (RowType)
			{
				case "A":
				case "M":
				case "N":
				case "X":
					// A, M, N, X and any unknown letter only update existing client records; P, Y
					// and Z may also create new ones.
					NewIsAllowed = false;
					break;
				case "P":
				case "Y":
				case "Z":
					NewIsAllowed = true;
					break;
				default:
					NewIsAllowed = false;
					break;
			}

			switch (RowType)
			{
				// M, N and unknown letters match on CrmId only, P, Y and Z on par id only, and A
				// and X on both. For example, "X" gives CrmidIsKey and ParidIsKey true with
				// NewIsAllowed false.
				case "M":
				case "N":
					CrmidIsKey = true;
					ParidIsKey = false;
					break;
				case "P":
				case "Y":
				case "Z":
					CrmidIsKey = false;
					ParidIsKey = true;
					break;
				case "A":
				case "X":
					CrmidIsKey = true;
					ParidIsKey = true;
					break;
				default:
					CrmidIsKey = true;
					ParidIsKey = false;
					break;
			}
		}

		public bool CrmidIsKey
		{
			get;
			private set;
		}

		public bool NewIsAllowed
		{
			get;
			private set;
		}

		#region Public properties

		public bool ParidIsKey
		{
			get;
			private set;
		}

		public string RowType 
		{
			get; 
			private set; 
		} 
	
		#endregion
	}

	/// <summary>
	/// One instance serves one table type, and its counters and client id cache keep growing over
	/// every Update and Unregister call made on it.
	/// </summary>
	class ImportDataProcessor : DataProcessor 
	{
		private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType); 

		private bool _abort = false;
		/// <summary>
		/// Default batch size; the constructor replaces it only with a dispatcher value strictly
		/// between 10 and 1000.
		/// </summary>
		private int _batchSize = 500;
		private IImportDispatcher _dispatcher;
		private List<DataFieldPair> _fieldPairs;
		/// <summary>
		/// Ids of client records already processed by this instance; a client record returned
		/// again, in the same batch or a later one, is not updated a second time.
		/// </summary>
		private StringCollection _clientCache = new StringCollection();
		/// <summary>
		/// Name of the configured field that carries the par id; it is kept out of the field pairs
		/// because AfterUpdateRecord writes it through BipId.
		/// </summary>
		private string _paridField = string.Empty;
		private int _recordsAdded;
		private int _recordsUnregistered;
		private int _recordsUpdated;
		/// <summary>
		/// Set by Update from the first record's row type; null until Update runs, and Unregister
		/// leaves whatever an earlier Update set.
		/// </summary>
		private RowTypeImportRules _rules;
		private TableType _tableType;
		/// <summary>
		/// Held as null instead of empty when no unmapped pairs exist, which is what
		/// AfterUpdateRecord checks.
		/// </summary>
		private List<DataFieldPair> _unmappedFieldPairs;
		private ImportFileWorker _worker;
		
		/// <summary>
		/// Raised after each batch that was not aborted, with the number of par records in that
		/// batch rather than the number of client records changed.
		/// </summary>
		public UnregisterBatchCompletedEventHandler UnregisterBatchCompleted;
		public UpdateBatchCompletedEventHandler UpdateBatchCompleted;

		#region Constructors

		public ImportDataProcessor(IImportDispatcher dispatcher, TableType type, ImportFileWorker worker)
		{
			_dispatcher = dispatcher;
			_tableType = type;
			_worker = worker;
			
			// Example: a dispatcher BatchSize of 250 is used, while 10, 1000 or 0 leave the
			// default of 500.
			if (_dispatcher.BatchSize > 10 && dispatcher.BatchSize < 1000)
			{
				_batchSize = _dispatcher.BatchSize;
			}
			
			FieldsBase fields = _dispatcher.Database.DataStructure.Tables.Lookup(type).Fields;
			ConfigFields<ConfigField> inputFields = _dispatcher.Config.GetInputFields(type);

			// Identify field used for external reference
			_paridField = _dispatcher.Config.GetParField(type);

			_fieldPairs = new List<DataFieldPair>();
			_unmappedFieldPairs = new List<DataFieldPair>();

			// Only configured input fields that exist in the client table with read-write access
			// become pairs; a name missing from the table or read-only is skipped without notice.
			foreach (ParField configField in inputFields)
			{
				if (String.Compare(configField.Name, _paridField, true) != 0)
				{
					IField field = fields.Lookup(configField.Name);
					if
					(
						field != null
						&& (field.Access & Access.ReadWrite) == Access.ReadWrite
					)
					{
						DataFieldPair fieldPair =
							new DataFieldPair(configField, field.Name);

						// A field with mapped source fields is applied to every matched record;
						// one without goes to the unmapped list.
						if (configField.MappedFields.Count > 0)
						{
							_fieldPairs.Add(fieldPair);
						}
						else
						{
							_unmappedFieldPairs.Add(fieldPair);
						}
					}
				}
			}

			if (_unmappedFieldPairs.Count == 0)
			{
				_unmappedFieldPairs = null;
			}
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Only sets a flag, which the batching loops read after each record and the batch methods
		/// read before calling the dispatcher; work already sent to the dispatcher is not undone.
		/// </summary>
		public void RequestAbort()
		{
			if (!_abort)
			{
				_abort = true;
			}
		}

		/// <summary>
		/// Clears the par link from client records matching the given par records, batch by batch;
		/// null or empty input does nothing, and a table type mismatch throws.
		/// </summary>
		public void Unregister(XmlRecords<ParXmlRecord> parRecords)
		{
			if (parRecords == null || parRecords.Count == 0)
			{
				return;
			}

			if (parRecords.Type != _tableType)
			{
				throw new Exception("The provided records doesn't match the table type specified for the processor.");
			}

			string rowType = parRecords[0].RowType;
			
			try
			{
				_log.DebugFormat
				(
					"Begin unregistering records. [Table={0}, Count={1:#,0}]",
					_tableType.ToString(),
					parRecords.Count.ToString()
				);
				
				XmlRecords<ParXmlRecord> batchRecords = new XmlRecords<ParXmlRecord>(_tableType);
			
				foreach (ParXmlRecord record in parRecords)
				{
					batchRecords.Add(record);

					// A batch is flushed as soon as it reaches the batch size, and the remainder
					// is flushed after the loop unless aborted. With 1,250 records and a size of
					// 500, this sends 500, 500, then 250.
					if (batchRecords.Count == _batchSize)
					{
						UnregisterBatch(batchRecords);
						batchRecords.Clear();
					}
				
					if (_abort) {
						break;
					}
				}

				if (!_abort && batchRecords.Count > 0)
				{
					UnregisterBatch(batchRecords);
				}
				
				_log.Debug("End unregistering records.");
			}
			finally
			{
				// The finally writes the running unregister total to the process log even when a
				// batch throws or the run is aborted.
				AddLogItem(ProcessLogType.Unregister, _recordsUnregistered);
			}
		}

		public void Update(XmlRecords<ParXmlRecord> parRecords)
		{
			if (parRecords == null || parRecords.Count == 0)
			{
				return;
			}

			if (parRecords.Type != _tableType)
			{
				throw new Exception("The provided records doesn't match the table type specified for the processor.");
			}

			// Every record in this call is treated with the rules of the first record's row type.
			_rules = new RowTypeImportRules(parRecords[0].RowType);
			
			try
			{
				_log.DebugFormat
				(
					"Begin updates and/or creating records. [Table={0}, Type={1}, Count={2:#,0}]",
					_tableType.ToString(),
					_rules.RowType,
					parRecords.Count.ToString()
				);

				XmlRecords<ParXmlRecord> batchRecords = new XmlRecords<ParXmlRecord>(_tableType);
			
				foreach (ParXmlRecord record in parRecords)
				{
					batchRecords.Add(record);

					if (batchRecords.Count == _batchSize)
					{
						UpdateBatch(batchRecords);
						batchRecords.Clear();
					}
				
					if (_abort) {
						break;
					}
				}

				if (!_abort && batchRecords.Count > 0)
				{
					UpdateBatch(batchRecords);
				}
				
				_log.Debug("End updating and/or creating records.");
			}
			finally
			{
				// Both values are the instance's running totals, logged even after an exception.
				AddLogItem(ProcessLogType.Add, _recordsAdded);
				AddLogItem(ProcessLogType.Update, _recordsUpdated);
			}
		}

		#endregion
		
		#region Protected methods

		/// <summary>
		/// Base class hook run after a client record has been filled from a par record. It links
		/// the client record to the par id, applies unmapped fields and sets company keys for
		/// persons. Both casts assume a par source and a client target.
		/// </summary>
		protected override void AfterUpdateRecord
		(
			List<DataFieldPair> fields,
			XmlRecord source,
			XmlRecord target
		) {
			ParXmlRecord parRecord = source as ParXmlRecord;
			ClientXmlRecord recordToCreate = target as ClientXmlRecord;

			// The comparison ignores case. A change is logged through FieldUpdated only when the
			// record already had a non-blank par id, so a first link leaves no log entry.
			if (String.Compare(recordToCreate.BipId, parRecord.Id, true) != 0)
			{
				if (!String.IsNullOrWhiteSpace(recordToCreate.BipId))
				{
					FieldUpdated(_paridField, target, recordToCreate.BipId, parRecord.Id);
				}

				recordToCreate.BipId = parRecord.Id;
			}

			// Unmapped fields never cause an update by themselves; they are copied only when the
			// record is already modified.
			if (target.IsModified && _unmappedFieldPairs != null)
			{
				foreach (DataFieldPair fieldPair in _unmappedFieldPairs)
				{
					UpdateField(fieldPair, source, target);
				}
			}

			// If the person is part of a Satsuma Easy company and CrmId should be entered when updating
			if (source.Type == TableType.Person)
			{
				if (_rules.CrmidIsKey && !String.IsNullOrEmpty(source.GetValue("field-27", String.Empty)))
				{
					target.SetValueDiscreet("sys__companyid", source.GetValue("field-27", String.Empty));
				}

				// If the primary key is Parid, write it's value to Crmid so that when using such a filter,
				// smart elements etc in the solution will work as wanted.
				if (_rules.ParidIsKey)
				{
					// Uses field-45 unless field-44 is exactly "1", in which case field-19 is
					// used.
					target.SetValueDiscreet
					(
						"sys__companyparid",
						source.GetValue
						(
							source.GetValue("field-44", String.Empty) != "1" ?
							"field-45" :
							"field-19"
						)
					);
				}
			}
		}

		/// <summary>
		/// For an existing client record, removes the unchanged field's attribute, so the node
		/// passed to the dispatcher and the update log carries only changed fields; new records
		/// keep every attribute.
		/// </summary>
		protected override void FieldNotUpdated(string field, XmlRecord targetRecord)
		{
			ClientXmlRecord record = targetRecord as ClientXmlRecord;

			if (record != null && !record.IsNew)
			{
				XmlElement elementToUpdate = record.Node as XmlElement;

				if (elementToUpdate != null)
				{
					if (elementToUpdate.Attributes.GetNamedItem(field) != null)
					{
						elementToUpdate.RemoveAttribute(field);
					}
				}
			}
		}

		protected override void FieldUpdated
		(
			string field,
			XmlRecord targetRecord,
			string oldValue,
			string newValue
		) {
			ClientXmlRecord record = targetRecord as ClientXmlRecord;

			if (record != null)
			{
				// Don't include the history table in the logs.
				// It will just clutter the log file.
				//
				if (!record.IsNew && record.Type != TableType.History)
				{
					_log.DebugFormat
					(
						"Field value updated. [table={0}, parid={1}, client id={2}, field={3}, new value={4}, old value={5}]",
						record.Type.ToString().ToLower(),
						record.BipId,
						record.Id,
						field,
						newValue,
						oldValue
					);
				}

				// Each change also becomes a <log name="field" value="old"/> child of the record
				// node, so the old value travels with the record to the dispatcher and
				// UpdateLog.xml. This happens for new and history records too, which are only left
				// out of the debug log.
				XmlElement node = record.Node.OwnerDocument.CreateElement("log");
				node.SetAttribute("name", field);
				node.SetAttribute("value", oldValue);

				record.Node.AppendChild(node);
			}
		}

		/// <summary>
		/// Returns true when any required mapped field has a value in the source; otherwise the
		/// base rule decides. Example: a required field holding "5" makes an empty mapped value
		/// clear the target.
		/// </summary>
		protected override bool UpdateFieldWithEmpty
		(
			DataFieldPair fieldPair,
			XmlRecord sourceRecord,
			XmlRecord targetRecord
		) {
			// Required fields are used to determine if the field should be emptied a null anyway.
			//
			if (fieldPair.SourceField.RequiredMappedFields.Count > 0)
			{
				foreach (string required in fieldPair.SourceField.RequiredMappedFields)
				{
					if (!String.IsNullOrEmpty(sourceRecord.GetValue(required, String.Empty)))
					{
						return true;
					}
				}
			}

			return base.UpdateFieldWithEmpty(fieldPair, sourceRecord, targetRecord);
		}

		#endregion

		#region Private properties

		/// <summary>
		/// Loads the existing UpdateLog.xml or starts a document with an empty &lt;records/&gt;
		/// root; on failure the error is logged and the document is returned as it stands.
		/// </summary>
		private XmlDocument UpdateLogDocument
		{
			get
			{
				XmlDocument doc = null;

				try
				{
					doc = new XmlDocument();

					if (File.Exists(UpdateLogFilename))
					{
						doc.Load(UpdateLogFilename);
					}
					else
					{
						// Firebird popped up a security exception when using encoding = utf-8.
						//
						doc.LoadXml
						(
							"<?xml version=\"1.0\" encoding=\"utf-16\"?><records/>"
						);
					}
				}
				catch (Exception ex)
				{
					_log.Error("ImportDataProcessor.UpdateLogDocument", ex);
				}

				return doc;
			}
		}

		private string UpdateLogFilename
		{
			get
			{
				return Path.Combine(_worker.ProcessFolder, "UpdateLog.xml");
			}
		}

		#endregion
		
		#region Public properties

		public int AddedCount
		{
			get { return _recordsAdded; }
		}

		public int UnregisteredCount
		{
			get { return _recordsUnregistered; }
		}

		public int UpdatedCount
		{
			get { return _recordsUpdated; }
		}

		public TableType TableType
		{
			get { return _tableType; }
		}
		
		#endregion
		
		#region Private methods

		/// <summary>
		/// Adds a count under a per-table node of the worker's log document and saves it to the
		/// worker's log file. The node's count attribute gets the value added, with a missing count
		/// read as 0, and a child entry keeps this count with the row type when rules are set.
		/// Errors are only logged, so a logging failure does not stop the import.
		/// </summary>
		private void AddLogItem(ProcessLogType type, int count)
		{
			try
			{
				XmlDocument doc = _worker.LogDocument;
			
				string tableName = String.Empty;
				string recordName = String.Empty;
				
				switch (type)
				{
					case ProcessLogType.Add:
						tableName = "adds";
						recordName = "add";
						break;
					case ProcessLogType.Unregister:
						tableName = "unregs";
						recordName = "unreg";
						break;
					case ProcessLogType.Update:
						tableName = "updates";
						recordName = "update";
						break;
					// Any other log type writes nothing.
					default:
						return;
				}
			
				XmlNode tableNode =
					doc.SelectSingleNode
					(
						String.Format
						(
							"/logs/{0}[table=\"{1}\"]",
							tableName,
							_tableType.ToString()
						)
					);

				if (tableNode == null)
				{
					tableNode = doc.CreateElement(tableName);
					
					XmlUtility.SetAttribute(tableNode, "table", _tableType.ToString());
					
					doc.DocumentElement.AppendChild(tableNode);
				}

				int total =
					XmlUtility.GetAttribute(tableNode, "count", 0) + count;

				XmlUtility.SetAttribute(tableNode, "count", total.ToString());

				XmlElement recordNode = doc.CreateElement(recordName);

				if (_rules != null)
				{
					recordNode.SetAttribute("type", _rules.RowType);
				}

				recordNode.SetAttribute("count", count.ToString());

				tableNode.AppendChild(recordNode);

				doc.Save(_worker.LogFilename);
			}
			catch (Exception ex)
			{
				_log.Error("ImportDataProcessor.AddLogItem", ex);
			}
		}
		
		/// <summary>
		/// Appends each dispatched client record to UpdateLog.xml and saves the whole file on each
		/// call. Records whose par id is empty, as UnregisterBatch leaves them, are written as a
		/// short element with sys__deleted="1"; all others are copied whole.
		/// </summary>
		private void AppendUpdateLog(XmlRecords<CrmXmlRecord> records)
		{
			if (records == null || records.Count == 0)
			{
				return;
			}

			try
			{
				XmlDocument doc = UpdateLogDocument;
				string recordName = records.Type.ToString().ToLower();

				foreach (CrmXmlRecord record in records)
				{
					if (String.IsNullOrEmpty(record.BipId))
					{
						XmlElement node = doc.CreateElement(recordName);

						node.SetAttribute("sys__id", record.Id);
						node.SetAttribute("sys__parid", record.BipId);
						node.SetAttribute("sys__deleted", "1");

						doc.DocumentElement.AppendChild(node);
					}
					else
					{
						// ImportNode is needed because the record's node belongs to another
						// XmlDocument and cannot be appended to this one directly.
						XmlNode node = doc.ImportNode(record.Node, true);

						if (node != null)
						{
							doc.DocumentElement.AppendChild(node);
						}
					}
				}

				doc.Save(UpdateLogFilename);
			}
			catch (Exception ex)
			{
				_log.Error("ImportDataProcessor.AppendUpdateLog", ex);
			}
		}

		/// <summary>
		/// Builds one condition per par record, asks the dispatcher for the matching client records
		/// and returns them under a &lt;records/&gt; root, empty when the dispatcher returns
		/// nothing. With sysfieldsonly true only sys__parid is sent; otherwise _rules must be set
		/// and decides the attributes.
		/// </summary>
		private XmlDocument GetClientData
		(
			XmlRecords<ParXmlRecord> parRecords,
			bool sysfieldsonly
		) {
			if (parRecords == null || parRecords.Count == 0)
			{
				return null;
			}

			if (_rules != null)
			{
				_log.DebugFormat
				(
					"Begin retrieving client data. [Table={0}, Type={1}, Crmid Key={2}, Parid Key={3}, Create New={4}]",
					_tableType.ToString(),
					_rules.RowType,
					_rules.CrmidIsKey.ToString(),
					_rules.ParidIsKey.ToString(),
					_rules.NewIsAllowed.ToString()
				);
			}
			else
			{
				_log.DebugFormat
				(
					"Begin retrieving client data. [Table={0}]",
					_tableType.ToString()
				);
			}

			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-16\" ?><conditions/>");
				
			foreach (ParXmlRecord record in parRecords)
			{
				// Example for row type "A", CrmId "42" and Id "P7": <condition sys__id="42"
				// sys__parid="P7" sys__addnew="0"/>. A blank CrmId leaves sys__id out, so only the
				// par id can match.
				XmlElement node = doc.CreateElement("condition");

				if (!sysfieldsonly)
				{
					if (_rules.CrmidIsKey)
					{
						if (!String.IsNullOrWhiteSpace(record.CrmId))
						{
							node.SetAttribute("sys__id", record.CrmId);

							// Special condition for Satsuma Easy.
							//
							if (TableType.Person == parRecords.Type)
							{
								if (_dispatcher.Client.ClientApplicationType == ClientApplicationType.Easy)
								{
									node.SetAttribute
									(
										"sys__companyid",
										((XmlElement)record.Node).GetAttribute("field-27")
									);
								}
							}
						}
					}
				}

				if (sysfieldsonly || _rules.ParidIsKey)
				{
					node.SetAttribute("sys__parid", record.Id);
				}
				
				if (!sysfieldsonly)
				{
					node.SetAttribute("sys__addnew", _rules.NewIsAllowed? "1": "0");
				}
				
				doc.DocumentElement.AppendChild(node);
			}
			
			if (sysfieldsonly)
			{
				// The request, and below it the response, are dumped through ClientLog under file
				// names built from the table type.
				ClientLog.DataDump(doc, String.Format("{0}-Before-Sys-GetRecords.xml", _tableType.ToString()), true);
			}
			else
			{
				ClientLog.DataDump(doc, String.Format("{0}-Before-GetRecords.xml", _tableType.ToString()), true);	
			}	

			string data = _dispatcher.GetRecords(parRecords.Type, doc.OuterXml);
			XmlDocument resultDoc = new XmlDocument();
			int count = 0;

			if (!String.IsNullOrEmpty(data))
			{
				resultDoc.LoadXml(data);

				if (sysfieldsonly)
				{
					ClientLog.DataDump(resultDoc, String.Format("{0}-After-Sys-GetRecords.xml", _tableType), true);
				}
				else
				{
					ClientLog.DataDump(resultDoc, String.Format("{0}-After-GetRecords.xml", _tableType), true);
				}
				
				count = resultDoc.SelectNodes("//records/*").Count;
			}
			else
			{
				resultDoc.LoadXml
				(
					"<?xml version=\"1.0\" encoding=\"utf-16\"?><records/>"
				);
			}

			_log.DebugFormat
			(
				"End retrieving client data. [Count={0:#,0}]",
				count
			);

			return resultDoc;
		}

		/// <summary>
		/// Finds the client records linked to the batch's par ids and clears their par id. It
		/// optionally builds one history record for each, then sends the unregister and history
		/// requests to the dispatcher.
		/// </summary>
		private void UnregisterBatch(XmlRecords<ParXmlRecord> batchRecords)
		{
			if (batchRecords == null || batchRecords.Count == 0)
			{
				return;
			}

			_log.DebugFormat
			(
				"Processing batch with unregistered records. [Table={0}, Count={1:#,0}]",
				_tableType.ToString(),
				batchRecords.Count.ToString()
			);
			
			try
			{
				XmlDocument dataDoc = GetClientData(batchRecords, true);
				XmlRecords<CrmXmlRecord> cleanedRecords =
					new XmlRecords<CrmXmlRecord>(_tableType);

				// Every returned element must be named after the table type, ignoring case; any
				// other element ends the batch with an exception.
				foreach (XmlNode node in dataDoc.SelectNodes("//records/*"))
				{
					if
					(
						String.Compare
						(
							_tableType.ToString(),
							node.Name,
							true
						) == 0
					)
					{
						cleanedRecords.Add
						(
							new ClientXmlRecord
							(
								_tableType,
								node,
								_dispatcher.Config
							)
						);
					}
					else
					{
						throw new Exception
						(
							String.Format
							(
								"This collection can only contain records of type [{0}]",
								_tableType.ToString().ToLower()
							)
						);
					}
				}

				if (cleanedRecords.Count == 0)
				{
					return;
				}

				XmlRecords<CrmXmlRecord> historyRecords = null;
				Dictionary<string, string> historyFields =
					new Dictionary<string, string>();

				// History records get temporary ids counting down from -1 (-1, -2, and so on)
				// within this batch.
				int historyRecordId = -1;

				if (_dispatcher.Config.UseHistory)
				{
					historyRecords =
						new XmlRecords<CrmXmlRecord>(TableType.History);

					foreach (ConfigField field in
						_dispatcher.Config.GetInputFields(TableType.History))
					{
						string expression = field.MappedExpression;

						if (!String.IsNullOrEmpty(expression))
						{
							historyFields.Add(field.Name, expression);
						}
					}
				}

				foreach (ClientXmlRecord record in cleanedRecords)
				{
					record.BipId = String.Empty;
				
					if (historyRecords != null)
					{
						ClientXmlRecord historyRecord = new ClientXmlRecord
						(
							TableType.History,
							historyRecords.CreateNew(),
							_dispatcher.Config
						);

						historyRecord.SetValue("sys__id", historyRecordId);
						historyRecords.Add(historyRecord);

						switch (_tableType)
						{
							case TableType.Company:
								historyRecord.SetValue("sys__companyid", record.Id);
								break;
							case TableType.Person:
								historyRecord.SetValue("sys__personid", record.Id);
								break;
						}

						// Each configured expression is stored as the value as it stands and
						// passed to FieldUpdated, so it also appears as a log child with an empty
						// old value.
						foreach (KeyValuePair<string, string> item in historyFields)
						{
							historyRecord.SetValue(item.Key, item.Value);
							FieldUpdated(item.Key, historyRecord, String.Empty, item.Value);
						}
						
						historyRecordId--;
					}
				}

				// If an abort was requested while the records were being built, nothing is sent
				// and no counter changes. Unregister runs before history creation, and
				// AppendUpdateLog writes these records as deleted entries because their BipId was
				// cleared above.
				if (!_abort)
				{
					if (cleanedRecords.Count > 0)
					{
						_log.InfoFormat
						(
							"Deleting parid from records. [Table={0}, Count={1:#,0}]",
							_tableType.ToString(),
							cleanedRecords.Count
						);

						ClientLog.DataDump
						(
							cleanedRecords.ToXml(),
							String.Format("Deleted-{0}.xml", _tableType.ToString()),
							true
						);

						_dispatcher.Unregister(cleanedRecords);
						AppendUpdateLog(cleanedRecords);
					}

					if (historyRecords != null && historyRecords.Count > 0)
					{
						_log.InfoFormat
						(
							"Add history. [Table={0}, Count={1:#,0}]",
							_tableType.ToString(),
							cleanedRecords.Count
						);

						ClientLog.DataDump
						(
							historyRecords.ToXml(),
							String.Format("History-{0}.xml", _tableType.ToString()),
							true
						);

						_dispatcher.CreateHistory(historyRecords, cleanedRecords.Type);
					}
				}
			
				if (!_abort)
				{
					_recordsUnregistered += cleanedRecords.Count;

					if (UnregisterBatchCompleted != null)
					{
						UnregisterBatchCompleted(batchRecords.Count);
					}
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Finds the client records for each par record and fills them from the mapped fields. It
		/// then sends new or changed records to the dispatcher in one update call.
		/// </summary>
		private void UpdateBatch(XmlRecords<ParXmlRecord> batchRecords)
		{
			if (batchRecords == null || batchRecords.Count == 0)
			{
				return;
			}

			if (_rules != null)
			{
				_log.DebugFormat
				(
					"Processing batch with updated or new records. [Table={0}, Type={1}, Count={2:#,0}]",
					_tableType.ToString(),
					_rules.RowType,
					batchRecords.Count.ToString()
				);
			}
			else
			{
				_log.DebugFormat
				(
					"Processing batch with updated or new records. [Table={0}, Count={1:#,0}]",
					_tableType.ToString(),
					batchRecords.Count.ToString()
				);
			}

			try
			{
				XmlDocument dataDoc = GetClientData
				(
					batchRecords,
					false
				);
				
				XmlRecords<CrmXmlRecord> cleanedRecords = new XmlRecords<CrmXmlRecord>(_tableType);
				int recordsToCreate = 0;
				int recordsToUpdate = 0;

				foreach (ParXmlRecord parRecord in batchRecords)
				{
					XmlNodeList nodes = null;

					// Matching order: for persons with a CrmId, sys__id plus sys__companyid equal
					// to ParentCrmId (sys__id alone on Easy clients). Then, for any record with a
					// CrmId, sys__id alone, and last the par id through sys__parid. The first
					// query that finds nodes is used.
					if (parRecord.CrmId.Length > 0)
					{
						if (_tableType == TableType.Person)
						{
							if (_dispatcher.Client.ClientApplicationType != ClientApplicationType.Easy)
							{
								nodes = dataDoc.SelectNodes
								(
									String.Format
									(
										"//records/*[@sys__id=\"{0}\" and @sys__companyid=\"{1}\"]",
										parRecord.CrmId,
										parRecord.ParentCrmId
									)
								);
							}
							else // special condition for Satsuma Easy
							{
								nodes = dataDoc.SelectNodes
								(
									String.Format
									(
										"//records/*[@sys__id=\"{0}\"]",
										parRecord.CrmId
									)
								);
							}
						}

						if (nodes == null || nodes.Count == 0)
						{
							nodes = dataDoc.SelectNodes
							(
								String.Format
								(
									"//records/*[@sys__id=\"{0}\"]",
									parRecord.CrmId
								)
							);
						}
					}

					if (nodes == null || nodes.Count == 0)
					{
						nodes = dataDoc.SelectNodes
						(
							String.Format
							(
								"//records/*[@sys__parid=\"{0}\"]",
								parRecord.Id
							)
						);
					}


					// Every matching node is processed, so one par record can update several
					// client records.
					if (nodes != null && nodes.Count > 0)
					{
						foreach (XmlNode node in nodes)
						{
							ClientXmlRecord crmRecord = new ClientXmlRecord
							(
								_tableType,
								node,
								_dispatcher.Config
							);

							// The host answers "add new" with a placeholder record whose id is empty or negative.
							crmRecord.IsNew = crmRecord.Id.Length == 0 || crmRecord.Id.StartsWith("-");

							// The id is cached before the update, so later batches and calls on
							// this instance skip this client record.
							if (!_clientCache.Contains(crmRecord.Id))
							{
								_clientCache.Add(crmRecord.Id);

								UpdateRecord(_fieldPairs, parRecord, crmRecord);

								// Records that stay unchanged are neither counted nor sent.
								if (crmRecord.IsNew)
								{
									recordsToCreate++;
									cleanedRecords.Add(crmRecord);
								}
								else if (crmRecord.IsModified)
								{
									recordsToUpdate++;
									cleanedRecords.Add(crmRecord);
								}
							}
						}
					}
				}

				if (!_abort && cleanedRecords.Count > 0)
				{
					if (_rules != null)
					{
						_log.InfoFormat
						(
							"Adding or updating records. [Table={0}, Type={1}, Adding={2:#,0}, Updating={3:#,0}]",
							_tableType.ToString(),
							_rules.RowType,
							recordsToCreate.ToString(),
							recordsToUpdate.ToString()
						);
					}
					else
					{
						_log.InfoFormat
						(
							"Adding or updating records. [Table={0}, Adding={1:#,0}, Updating={2:#,0}]",
							_tableType.ToString(),
							recordsToCreate.ToString(),
							recordsToUpdate.ToString()
						);
					}

					ClientLog.DataDump
					(
						cleanedRecords.ToXml(),
						String.Format("Updated-{0}.xml", _tableType.ToString()),
						true
					);

					_dispatcher.Update(cleanedRecords);
					AppendUpdateLog(cleanedRecords);
				}

				// Counters and the completion event change only when no abort was requested, so an
				// aborted batch adds nothing to the totals even if its records were already sent.
				if (!_abort)
				{
					_recordsAdded += recordsToCreate;
					_recordsUpdated += recordsToUpdate;

					if (UpdateBatchCompleted != null)
					{
						UpdateBatchCompleted(batchRecords.Count);
					}
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		#endregion
	}
}
