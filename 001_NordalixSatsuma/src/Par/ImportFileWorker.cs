using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Nordalix.Satsuma.Data;
using Nordalix.Satsuma.Par.Core.Import;
using Nordalix.Satsuma.Utility;
using Nordalix.Satsuma.Utility.Core;

namespace Nordalix.Satsuma.Par
{
	/// <summary>Klass som hanterar inläsningen och bearbetningen av PAR-arbetsfilen.</summary>
	public class ImportFileWorker
	{
		#region Constructors

		/// <summary>Skapar ett nytt objekt av klassen <see cref="ImportFileWorker">ImportFileWorker</see>.</summary>
		/// <param name="dispatcher">Ett <see cref="IImportDispatcher">IImportDispatcher</see>-objekt.</param>
		public ImportFileWorker(IImportDispatcher dispatcher)
		{
			if (dispatcher == null)
			{
				throw new Exception("The parameter [dispatcher] cannot be null.");
			}

			if (dispatcher.Client == null)
			{
				throw new Exception("The [dispatcher] parameter must proved a [IClient] object.");
			}

			if (dispatcher.Client.Config == null)
			{
				throw new Exception("The [dispatcher] parameter must provide [ParConfig] object.");
			}

			if (dispatcher.Database == null)
			{
				throw new Exception("The [dispatcher] parameter must provide [IDatabase] object.");
			}

			if (!dispatcher.Database.IsOpen)
			{
				throw new Exception("The database must be open.");
			}

			this._dispatcher = dispatcher;
			Script.Initialize((this._dispatcher.Client.Config as ParConfig).FileName);
		}

		#endregion

		/// <summary>Hämtar dokumentet med loggningen av bearbetningen av arbetsfilen.</summary>
		/// <value>Ett <see cref="XmlDocument">XmlDocument</see>-objekt med loggninformationen.</value>
		internal XmlDocument LogDocument
		{
			get
			{
				XmlDocument document = null;

				try
				{
					document = new XmlDocument();

					if (File.Exists(this.LogFilename))
					{
						document.Load(this.LogFilename);
					}
					else
					{
						document.LoadXml("<?xml version=\"1.0\" encoding=\"utf-16\"?><logs/>");
					}
				}
				catch (Exception ex)
				{
					_log.Error("ImportDataProcessor.UpdateLogDocument", ex);
				}

				return document;
			}
		}

		/// <summary>Hämtar filnamnet med loggningen av bearbetningen av arbetsfilen.</summary>
		/// <value>Ett <see cref="String">String</see>-objekt med filnamnet.</value>
		internal string LogFilename
		{
			get
			{
				return Path.Combine(this.ProcessFolder, LOG_FILENAME);
			}
		}

		/// <summary>Hämtar str&auml;ngen med namnet p&aring; den aktuella katalogen &quot;Processing&quot;.</summary>
		/// <value>Ett <see cref="String">String</see>-objekt med str&auml;ngen.</value>
		internal string ProcessFolder
		{
			get
			{
				return Path.Combine(this._dispatcher.ImportFolder, PROCESSING_DIRECTORY);
			}
		}

		#region Methods

		/// <summary>Lägger till ett loggningsobjekt i loggen.</summary>
		/// <param name="rowType">Radtypen.</param>
		/// <param name="count">Antal rader i arbetsfilen med angivna radtypen.</param>
		private void AddLogItem(string rowType, int count)
		{
			try
			{
				XmlDocument log = this.LogDocument;
				XmlNode node = log.SelectSingleNode("/" + LOGS_ELEMENT + "/" + LOG_ELEMENT);

				if (node == null)
				{
					node = log.CreateElement(LOG_ELEMENT);
					log.DocumentElement.AppendChild(node);
				}

				// skriv loggningsuppgifter om filen i logg-dokumentet
				int rows = XmlUtility.GetAttribute(node, "count", 0) + count;
				XmlUtility.SetAttribute(node, "count", rows.ToString());

				// skriv loggningsuppgifter om radtyperna i logg-dokumentet
				XmlElement item = log.CreateElement("rows");
				item.SetAttribute("type", rowType);
				item.SetAttribute("count", count.ToString());
				node.AppendChild(item);

				// spara logg-dokumentet
				log.Save(this.LogFilename);
			}
			catch (Exception ex)
			{
				_log.Error("ImportFileWorker.AddLogItem", ex);
			}
		}

		/// <summary>Hämtar uppsättningen av poster i arbetsfilen för angiven tabelltyp och åtgärd.</summary>
		/// <param name="type">Tabelltypen.</param>
		/// <param name="rowType">Filens radtyp.</param>
		/// <param name="colRemove">Kolumnen med borttagningsmarkören i arbetsfilen.</param>
		/// <param name="remove">Anger medpå poster som ska avregistreras har borttagningsmarkören angiven.</param>
		/// <returns>Ett <see cref="XmlRecords">XmlRecords</see>-objekt med arbetsfilens poster.</returns>
		private global::Nordalix.Satsuma.Data.XmlRecords<ParXmlRecord> GetRecords(TableType type, string rowType, string colRemove, bool remove)
		{
			_log.DebugFormat("Begin loading records from PAR. [Table={0}, Type={1}, Action={2}]", type.ToString(), rowType, remove ? "Unregister" : "Update");

			XmlRecords<ParXmlRecord> records = new XmlRecords<ParXmlRecord>(type);
			string xpath = String.Empty;
			if (remove)
			{
				xpath = String.Format("/datarows/datarow[@field-2='{0}' and @{1}!='']", rowType, colRemove);
			}
			else
			{
				// vanlig process
				// läser enbart poster utan borttagningsmarkör
				xpath = String.Format("/datarows/datarow[@field-2='{0}' and (not (@{1}) or @{1}='')]", rowType, colRemove);
			}

			XmlNodeList nodes = this._data.SelectNodes(xpath);
			System.Collections.Specialized.StringCollection keys = new System.Collections.Specialized.StringCollection();

			if (nodes.Count > 0)
			{
				foreach (XmlNode node in nodes)
				{
					ParXmlRecord record = new ParXmlRecord(node, type, this._dispatcher.Client);

					// posterna kan ha duplicerats i arbetsfilen
					// returnera endast unika poster
					if (!keys.Contains(record.Key))
					{
						keys.Add(record.Key);
						records.Add(record);
					}
				}
			}

			_log.DebugFormat("End loading records from PAR. [Count={0:#,0}]", records.Count.ToString());

			return records;
		}

		/// <summary>Rapporterar förloppet när en omgång poster har avregistrerats.</summary>
		private void Processor_UnregisterBatchCompleted(int count)
		{
			this._batchCount += count;

			if (this._processor.TableType == TableType.Company)
			{
				this.SendUpdateReport(LanguageBundle.GetString("ImportFileWorker.UpdateUnregisterC", string.Format("{0:#,0}", this._batchCount)));
			}
			else if (this._processor.TableType == TableType.Person)
			{
				this.SendUpdateReport(LanguageBundle.GetString("ImportFileWorker.UpdateUnregisterP", string.Format("{0:#,0}", this._batchCount)));
			}
		}

		/// <summary>Rapporterar förloppet när en omgång poster har uppdaterats.</summary>
		private void Processor_UpdateBatchCompleted(int count)
		{
			this._batchCount += count;

			if (this._processor.TableType == TableType.Company)
			{
				this.SendUpdateReport(LanguageBundle.GetString("ImportFileWorker.UpdateUpdateC", string.Format("{0:#,0}", this._batchCount)));
			}
			else if (this._processor.TableType == TableType.Person)
			{
				this.SendUpdateReport(LanguageBundle.GetString("ImportFileWorker.UpdateUpdateP", string.Format("{0:#,0}", this._batchCount)));
			}
		}

		/// <summary>Skickar en rapport om att en uppgift har påbörjats.</summary>
		private void SendBeginReport(string message)
		{
			if (this.WorkTaskReport != null)
			{
				this.WorkTaskReport(ProgressStatus.BeginFileImportTask, message);
			}
		}

		/// <summary>Skickar en rapport om att en uppgift har avslutats.</summary>
		private void SendEndReport(string message)
		{
			if (this.WorkTaskReport != null)
			{
				this.WorkTaskReport(ProgressStatus.EndFileImportTask, message);
			}
		}

		/// <summary>Skickar en lägesrapport för en pågående uppgift.</summary>
		private void SendUpdateReport(string message)
		{
			if (this.WorkTaskReport != null)
			{
				this.WorkTaskReport(ProgressStatus.UpdateFileImportTask, message);
			}
		}

		/// <summary>Initierar processorn för angiven tabelltyp.</summary>
		private void SetupProcessor(TableType table)
		{
			this._batchCount = 0;
			this._processor = new ImportDataProcessor(this._dispatcher, table, this);
			this._processor.UnregisterBatchCompleted += Processor_UnregisterBatchCompleted;
			this._processor.UpdateBatchCompleted += Processor_UpdateBatchCompleted;
		}

		/// <summary>Rensar bort innehållet och använda resurser.</summary>
		public void Dispose()
		{
			Script.Release();
		}

		/// <summary>Läser in och extraherar arbetsfilen för bearbetning.
		/// <p>Filen extraherar till katalogen i importkatalogen för pågående import.</p></summary>
		/// <param name="file">En <see cref="FileInfo">FileInfo</see> med arbetsfilen som ska bearbetas.</param>
		/// <param name="remove">Anger medpå poster som ska avregistreras har borttagningsmarkören angiven.</param>
		/// <returns>Arbetsfilen att bearbeta.</returns>
		public FileInfo LoadFile(FileInfo file, bool remove)
		{
			FileInfo workfile = null;

			try
			{
				this.SendBeginReport(LanguageBundle.GetString("ImportFileWorker.BeginLoadFile"));

				// initiera värden inför fortsatt bearbetning
				this._data = null;
				this._dataReader = null;
				this._dataCount = 0;
				this._dataCompanyCount = 0;
				this._dataPersonCount = 0;

				// kontrollera funktionssparameter
				if (!file.Exists)
				{
					throw new Exception("The file specified by the parameter [file] does not exist or is not available.");
				}

				// sätt upp felsökningskatalog för importprocessen
				ClientLog.DataDumpFolder = Path.Combine(this.ProcessFolder, DEBUG_DIRECTORY);

				// kontrollera arbetskatalogen
				if (Directory.Exists(this.ProcessFolder))
				{
					// töm arbetskatalogen
					InputOutput.DeleteDirectory(this.ProcessFolder);
				}

				// flytta arbetsfilen till arbetskatalogen
				if (remove)
				{
					// flytta filen
					workfile = InputOutput.MoveFile(file, this.ProcessFolder);
				}
				else
				{
					// kopiera filen
					workfile = InputOutput.CopyFile(file, this.ProcessFolder);
				}

				// bearbeta filen
				this._dataReader = new ImportFileReader();
				this._dataReader.OutputFormat = ReaderOutputFormat.Xml;
				this._dataReader.Filename = workfile.FullName;
				this._dataReader.ColumnDelimiter = ';';
				this._dataReader.KeepRowTypeCount = true;

				// läser in alla poster från arbetsfilen
				this._dataCount = this._dataReader.Read();

				if (!this._abort)
				{
					if (this._dataCount == 0)
					{
						// ingen fil, eller posterna i arbetsfilen innehåller inga rader
						throw new Exception("The file does not contain any rows to process.");
					}

					this._data = this._dataReader.Output as XmlDocument;

					// summera antal företag
					if (this._dataReader.RowTypeCounts.ContainsKey("M"))
					{
						this._dataCompanyCount += this._dataReader.RowTypeCounts["M"];
						this.AddLogItem("M", this._dataReader.RowTypeCounts["M"]);
					}

					if (this._dataReader.RowTypeCounts.ContainsKey("Y"))
					{
						this._dataCompanyCount += this._dataReader.RowTypeCounts["Y"];
						this.AddLogItem("Y", this._dataReader.RowTypeCounts["Y"]);
					}

					if (this._dataReader.RowTypeCounts.ContainsKey("A"))
					{
						this._dataCompanyCount += this._dataReader.RowTypeCounts["A"];
						this.AddLogItem("A", this._dataReader.RowTypeCounts["A"]);
					}

					if (this._dataReader.RowTypeCounts.ContainsKey("P"))
					{
						// punktmarkerade poster ska adderas med både personer och företag
						this._dataCompanyCount += this._dataReader.RowTypeCounts["P"];
						this._dataPersonCount += this._dataReader.RowTypeCounts["P"];
						this.AddLogItem("P", this._dataReader.RowTypeCounts["P"]);
					}

					// summera antal personer
					if (this._dataReader.RowTypeCounts.ContainsKey("N"))
					{
						this._dataPersonCount += this._dataReader.RowTypeCounts["N"];
						this.AddLogItem("N", this._dataReader.RowTypeCounts["N"]);
					}

					if (this._dataReader.RowTypeCounts.ContainsKey("Z"))
					{
						this._dataPersonCount += this._dataReader.RowTypeCounts["Z"];
						this.AddLogItem("Z", this._dataReader.RowTypeCounts["Z"]);
					}

					if (this._dataReader.RowTypeCounts.ContainsKey("X"))
					{
						this._dataPersonCount += this._dataReader.RowTypeCounts["X"];
						this.AddLogItem("X", this._dataReader.RowTypeCounts["X"]);
					}

					// dumpa behandlad arbetsfil till loggningskatalogen
					ClientLog.DataDump(this._data, "data.xml", false);

					if (this._dataCompanyCount > 0 && this._dataPersonCount > 0)
					{
						this.SendEndReport(LanguageBundle.GetString("ImportFileWorker.EndLoadFileCP", string.Format("{0:#,0}", this._dataCompanyCount), string.Format("{0:#,0}", this._dataPersonCount)));
					}
					else if (this._dataCompanyCount > 0)
					{
						this.SendEndReport(LanguageBundle.GetString("ImportFileWorker.EndLoadFileC", string.Format("{0:#,0}", this._dataCompanyCount)));
					}
					else if (this._dataPersonCount > 0)
					{
						this.SendEndReport(LanguageBundle.GetString("ImportFileWorker.EndLoadFileP", string.Format("{0:#,0}", this._dataPersonCount)));
					}
				}
			}
			finally
			{
				// rensa använda resurser
				if (this._dataReader != null)
				{
					this._dataReader = null;
				}
			}

			return workfile;
		}

		/// <summary>Flyttar överförden (arbetskatalogen) till arkiv.</summary>
		/// <param name="file">En <see cref="FileInfo">FileInfo</see> med arbetsfilen (som bearbetats).</param>
		/// <param name="succeeded">Ska importen räknas som lyckad.</param>
		public void MoveToArchive(FileInfo file, bool succeeded)
		{
			try
			{
				if (succeeded)
				{
					ClientLog.ClearDataDump();
				}

				if (file != null && File.Exists(file.FullName))
				{
					// bygg upp sökvägen till importarkivet
					string archive = Path.Combine(this._dispatcher.ImportHistoryFolder, succeeded ? "Archive\\Completed" : "Archive\\Failed");

					// använd själva filens namn (utan ändelsen) som undermapp i arkivet
					archive = Path.Combine(archive, file.Name.Remove(file.Name.Length - file.Extension.Length));

					_log.InfoFormat("Moving files to archive. [source folder={0}, archive folder={1}]", this.ProcessFolder, archive);

					// flytta filen från arbetsmappen till arkivet
					InputOutput.MoveDirectory(new DirectoryInfo(this.ProcessFolder), archive);
				}
			}
			catch (Exception ex)
			{
				_log.Error("ImportFileWorker.MoveToArchive", ex);
			}
		}

		/// <summary>Indikerar att operationen ska avbrytas.</summary>
		public void RequestAbort()
		{
			if (!this._abort)
			{
				this._abort = true;

				// avbryt inläsningen av filen
				if (this._dataReader != null)
				{
					this._dataReader.Cancel = true;
				}

				// avbryt bearbetningen av importdata
				if (this._processor != null)
				{
					this._processor.RequestAbort();
				}
			}
		}

		/// <summary>Återställer arbetsfilen i importkatalogen.</summary>
		/// <param name="file">En <see cref="FileInfo">FileInfo</see> med arbetsfilen som ska återställas.</param>
		public void Restore(FileInfo file)
		{
			try
			{
				if (file != null && File.Exists(file.FullName))
				{
					// kontrollera så att arbetsfilen, som redan genomsökts,
					// inte redan finns i importkatalogen
					if (!File.Exists(Path.Combine(this._dispatcher.ImportFolder, file.Name)))
					{
						InputOutput.CopyFile(file, this._dispatcher.ImportFolder);
					}
				}
			}
			catch (Exception ex)
			{
				_log.Error("ImportFileWorker.Restore", ex);
			}
		}

		/// <summary>Avregistrerar företagen i arbetsfilen.</summary>
		public void UnregisterCompanies()
		{
			this._unregisteredCompanyCount = 0;

			if (this._dataCompanyCount == 0)
			{
				return;
			}

			this.SendBeginReport(LanguageBundle.GetString("ImportFileWorker.BeginUnregisterC"));

			// initiera processorn
			this.SetupProcessor(TableType.Company);

			if (!this._abort)
			{
				// avregistrera posterna
				this._processor.Unregister(this.GetRecords(TableType.Company, "A", "field-31", true));
			}

			this._unregisteredCompanyCount = this._processor.UnregisteredCount;

			if (this._unregisteredCompanyCount > 0)
			{
				this.SendEndReport(LanguageBundle.GetString("ImportFileWorker.EndUnregisterCU", string.Format("{0:#,0}", this._unregisteredCompanyCount)));
			}
			else
			{
				this.SendEndReport(LanguageBundle.GetString("ImportFileWorker.EndUnregisterC"));
			}
		}

		/// <summary>Avregistrerar personerna i arbetsfilen.</summary>
		public void UnregisterPersons()
		{
			this._unregisteredPersonCount = 0;

			if (this._dataPersonCount == 0)
			{
				return;
			}

			this.SendBeginReport(LanguageBundle.GetString("ImportFileWorker.BeginUnregisterP"));

			// initiera processorn
			this.SetupProcessor(TableType.Person);

			if (!this._abort)
			{
				// avregistrera posterna
				this._processor.Unregister(this.GetRecords(TableType.Person, "X", "field-38", true));
			}

			this._unregisteredPersonCount = this._processor.UnregisteredCount;

			if (this._unregisteredPersonCount > 0)
			{
				this.SendEndReport(LanguageBundle.GetString("ImportFileWorker.EndUnregisterPU", string.Format("{0:#,0}", this._unregisteredPersonCount)));
			}
			else
			{
				this.SendEndReport(LanguageBundle.GetString("ImportFileWorker.EndUnregisterP"));
			}
		}

		/// <summary>Uppdaterar företagen i arbetsfilen.</summary>
		public void UpdateCompanies()
		{
			this._addedCompanyCount = 0;
			this._updatedCompanyCount = 0;

			if (this._dataCompanyCount == 0)
			{
				return;
			}

			this.SendBeginReport(LanguageBundle.GetString("ImportFileWorker.BeginUpdateC"));

			// initiera processorn
			this.SetupProcessor(TableType.Company);

			// vanlig uppdatering
			if (!this._abort)
			{
				this._processor.Update(this.GetRecords(TableType.Company, "M", "field-31", false));
			}

			if (!this._abort)
			{
				this._processor.Update(this.GetRecords(TableType.Company, "Y", "field-31", false));
			}

			if (!this._abort)
			{
				this._processor.Update(this.GetRecords(TableType.Company, "A", "field-31", false));
			}

			if (!this._abort)
			{
				this._processor.Update(this.GetRecords(TableType.Company, "P", "field-31", false));
			}

			this._addedCompanyCount = this._processor.AddedCount;
			this._updatedCompanyCount = this._processor.UpdatedCount;

			if (this._addedCompanyCount > 0 && this._updatedCompanyCount > 0)
			{
				this.SendEndReport(LanguageBundle.GetString("ImportFileWorker.EndUpdateCNU", string.Format("{0:#,0}", this._addedCompanyCount), string.Format("{0:#,0}", this._updatedCompanyCount)));
			}
			else if (this._addedCompanyCount > 0)
			{
				this.SendEndReport(LanguageBundle.GetString("ImportFileWorker.EndUpdateCN", string.Format("{0:#,0}", this._addedCompanyCount)));
			}
			else if (this._updatedCompanyCount > 0)
			{
				this.SendEndReport(LanguageBundle.GetString("ImportFileWorker.EndUpdateCU", string.Format("{0:#,0}", this._updatedCompanyCount)));
			}
			else
			{
				this.SendEndReport(LanguageBundle.GetString("ImportFileWorker.EndUpdateC"));
			}
		}

		/// <summary>Uppdaterar personerna i arbetsfilen.</summary>
		public void UpdatePersons()
		{
			this._addedPersonCount = 0;
			this._updatedPersonCount = 0;

			if (this._dataPersonCount == 0)
			{
				return;
			}

			this.SendBeginReport(LanguageBundle.GetString("ImportFileWorker.BeginUpdateP"));

			// initiera processorn
			this.SetupProcessor(TableType.Person);

			// vanlig uppdatering
			if (!this._abort)
			{
				this._processor.Update(this.GetRecords(TableType.Person, "N", "field-38", false));
			}

			if (!this._abort)
			{
				this._processor.Update(this.GetRecords(TableType.Person, "Z", "field-38", false));
			}

			if (!this._abort)
			{
				this._processor.Update(this.GetRecords(TableType.Person, "X", "field-38", false));
			}

			if (!this._abort)
			{
				this._processor.Update(this.GetRecords(TableType.Person, "P", "field-38", false));
			}

			this._addedPersonCount = this._processor.AddedCount;
			this._updatedPersonCount = this._processor.UpdatedCount;

			if (this._addedPersonCount > 0 && this._updatedPersonCount > 0)
			{
				this.SendEndReport(LanguageBundle.GetString("ImportFileWorker.EndUpdatePNU", string.Format("{0:#,0}", this._addedPersonCount), string.Format("{0:#,0}", this._updatedPersonCount)));
			}
			else if (this._addedPersonCount > 0)
			{
				this.SendEndReport(LanguageBundle.GetString("ImportFileWorker.EndUpdatePN", string.Format("{0:#,0}", this._addedPersonCount)));
			}
			else if (this._updatedPersonCount > 0)
			{
				this.SendEndReport(LanguageBundle.GetString("ImportFileWorker.EndUpdatePU", string.Format("{0:#,0}", this._updatedPersonCount)));
			}
			else
			{
				this.SendEndReport(LanguageBundle.GetString("ImportFileWorker.EndUpdateP"));
			}
		}

		#endregion

		#region Private fields

		/// <summary>Loggningsobjekt för klassen.</summary>
		private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>Sant om användaren önskar avbryta.</summary>
		private bool _abort;

		/// <summary>Antal tillagda poster i datakällan.</summary>
		private int _addedCompanyCount;

		/// <summary>Antal tillagda poster i datakällan.</summary>
		private int _addedPersonCount;

		/// <summary>Antal hanterade poster.</summary>
		private int _batchCount;

		/// <summary>Arbetsfilen att bearbeta.</summary>
		private XmlDocument _data;

		/// <summary>Antal poster i arbetsfilen.</summary>
		private int _dataCount;

		/// <summary>Antal poster med företagsdata i arbetsfilen.</summary>
		private int _dataCompanyCount;

		/// <summary>Antal poster med persondata i arbetsfilen.</summary>
		private int _dataPersonCount;

		/// <summary>En <see cref="ImportFileReader">ImportFileReader</see> som används för inläsning av arbetsfilen.</summary>
		private ImportFileReader _dataReader;

		/// <summary>Den dispatcher som hanterar importen av arbetsfilen.</summary>
		private IImportDispatcher _dispatcher;

		/// <summary>Processorn som bearbetar importdata.</summary>
		private ImportDataProcessor _processor;

		/// <summary>Antal unregistrerade poster i datakällan.</summary>
		private int _unregisteredCompanyCount;

		/// <summary>Antal unregistrerade poster i datakällan.</summary>
		private int _unregisteredPersonCount;

		/// <summary>Antal uppdaterade poster i datakällan.</summary>
		private int _updatedCompanyCount;

		/// <summary>Antal uppdaterade poster i datakällan.</summary>
		private int _updatedPersonCount;

		#endregion

		#region Internal fields
		/// <summary>Anropas för att rapportera förloppet av bearbetningen.</summary>
		internal WorkTaskReportEventHandler WorkTaskReport;

		#endregion

		#region Private constants

		/// <summary>Namnet på rotelementet i loggen.</summary>
		private const string LOGS_ELEMENT = "logs";

		/// <summary>Namnet på elementet för arbetsfilen i loggen.</summary>
		private const string LOG_ELEMENT = "file";

		/// <summary>Filnamnet på loggen.</summary>
		private const string LOG_FILENAME = "Log.xml";

		/// <summary>Namnet på felsökningskatalogen.</summary>
		private const string DEBUG_DIRECTORY = "Debug";

		/// <summary>Namnet på arbetskatalogen.</summary>
		private const string PROCESSING_DIRECTORY = "Processing";

		#endregion

		#region Public properties

		/// <summary>Hämtar antalet tillagda rader i det aktuella importobjektet.</summary>
		/// <value>Ett <see cref="Int32">Int32</see> med antalet rader i arbetsfilen som importerats i expansiomen.</value>
		public int AddedCompanyCount
		{
			get
			{
				return this._addedCompanyCount;
			}
		}

		/// <summary>Hämtar antalet tillagda rader i det aktuella importobjektet.</summary>
		/// <value>Ett <see cref="Int32">Int32</see> med antalet rader i arbetsfilen som importerats i expansiomen.</value>
		public int AddedPersonCount
		{
			get
			{
				return this._addedPersonCount;
			}
		}

		/// <summary>Hämtar antalet rader i det aktuella importobjektet.</summary>
		/// <value>Ett <see cref="Int32">Int32</see> med antalet rader i arbetsfilen.</value>
		public int DataCount
		{
			get
			{
				return this._dataCount;
			}
		}

		/// <summary>Hämtar antalet rader i det aktuella importobjektet med företagsdata.</summary>
		/// <value>Ett <see cref="Int32">Int32</see> med antalet rader i arbetsfilen med företagsdata.</value>
		public int DataCompanyCount
		{
			get
			{
				return this._dataCompanyCount;
			}
		}

		/// <summary>Hämtar antalet rader i det aktuella importobjektet med persondata.</summary>
		/// <value>Ett <see cref="Int32">Int32</see> med antalet rader i arbetsfilen med persondata.</value>
		public int DataPersonCount
		{
			get
			{
				return this._dataPersonCount;
			}
		}

		/// <summary>Hämtar antalet unregistrerade rader i det aktuella importobjektet.</summary>
		/// <value>Ett <see cref="Int32">Int32</see> med antalet rader i arbetsfilen som unregistrerats i expansiomen.</value>
		public int UnregisteredCompanyCount
		{
			get
			{
				return this._unregisteredCompanyCount;
			}
		}

		/// <summary>Hämtar antalet unregistrerade rader i det aktuella importobjektet.</summary>
		/// <value>Ett <see cref="Int32">Int32</see> med antalet rader i arbetsfilen som unregistrerats i expansiomen.</value>
		public int UnregisteredPersonCount
		{
			get
			{
				return this._unregisteredPersonCount;
			}
		}

		/// <summary>Hämtar antalet uppdaterade rader i det aktuella importobjektet.</summary>
		/// <value>Ett <see cref="Int32">Int32</see> med antalet rader i arbetsfilen som uppdaterats i expansiomen.</value>
		public int UpdatedCompanyCount
		{
			get
			{
				return this._updatedCompanyCount;
			}
		}

		/// <summary>Hämtar antalet uppdaterade rader i det aktuella importobjektet.</summary>
		/// <value>Ett <see cref="Int32">Int32</see> med antalet rader i arbetsfilen som uppdaterats i expansiomen.</value>
		public int UpdatedPersonCount
		{
			get
			{
				return this._updatedPersonCount;
			}
		}

		#endregion
	}
}
