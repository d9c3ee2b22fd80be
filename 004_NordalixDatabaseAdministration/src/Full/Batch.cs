namespace Nordalix.Database.Administration.Full
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Xml;
	using System.Xml.Linq;
	using Nordalix.Data.Components.Wrapper;
	using Nordalix.Database.Administration.Core;
    using Nordalix.Database.Administration.Full.Interfaces;
    using Nordalix.Database.Administration.Core.Utils;
    using log4net;
    using Nordalix.Database.Administration.Simple;

    /// <summary>
	/// Implements a batch of collected changes applied to an object
	/// model's items. This is the central class in building a light-
	/// weight LDC notation based object model.
	/// </summary>
	public class Batch : ISimpleBatch 
	{
        /// <summary>
        /// The default logger for the Batch.
        /// </summary>
        private static readonly ILog _log =
            LogManager.GetLogger(
                System.Reflection.MethodBase.GetCurrentMethod().DeclaringType
                );
		#region Fields

		private List<Item> _items = new List<Item>();
				
		private List<object> _addedItems = new List<object>();
				
		private List<object> _deletedItems = new List<object>();
				
		private List<object> _updatedItems = new List<object>();

		private List<File> _addedFiles = new List<File>();
	
		private List<File> _deletedFiles = new List<File>();

		private List<File> _updatedFiles = new List<File>();

		private List<SystemFile> _addedSystemFiles = new List<SystemFile>();

		private List<SystemFile> _updatedSystemFiles = new List<SystemFile>();

		#endregion Fields

		
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the Batch class.
		/// </summary>
		/// <param name="database">The database that this batch belongs to.</param>
		internal Batch(Database database) 
		{
			if (database == null)
			{
				throw new ArgumentRequiredException("database");
			}

			this.Database = database;
			this.IsExecuted = false;
			this.RefreshIsRequired = false;
		}
		
		#endregion Constructors


		#region Properties
		/// <summary>
		/// Gets the database that this batch belongs to.
		/// </summary>
		/// <value>The database that this batch belongs to.</value>
		public Database Database { get; private set; }	

		/// <summary>
		/// Returns a boolean indicating whether or not the batch should
		/// be dumped to log in case of exceptions.
		/// </summary>
		/// <value>Boolean indicating whether or not the current batch should
		/// be dumped to log in case of exceptions.</value>
		private bool DumpXmlOnFailure
		{
			get
			{
				return false;
			}
		}

		#endregion Properties

		#region Methods

		/// <summary>
		/// This method creates a XML element that contains information about
		/// added, deleted or updated items that the batch contains, depending
		/// on which of these that's specified.
		/// </summary>
		/// <param name="state">An enumerated value that specifies if the
		/// XElement that is created should contain information about added,
		/// updated or deleted items.</param>
		/// <returns>A XML element containing information about items in the batch.</returns>
		private XElement CreateBatchElement(ItemState state) 
		{
			XElement batch = null;

			List<IBatchItem> items = null;
			switch (state)
			{
				case ItemState.Deleted:
					items = this._deletedItems
						.Where(i => { return i is IBatchItem && !(i is IDeletedMemberBatchItem); })
						.Select(i => i as IBatchItem)
						.ToList<IBatchItem>();
					break;
				case ItemState.Modified:
					items = this._updatedItems
						.Where(i => i is IBatchItem)
						.Select(i => i as IBatchItem)
						.ToList<IBatchItem>();
					break;
				case ItemState.New:
					items = this._addedItems
						.Where(i => i is IBatchItem)
						.Select(i => i as IBatchItem)
						.ToList<IBatchItem>();
					break;
			}

			if (items != null)
			{
				List<XElement> batchXml = new List<XElement>();
				items.ForEach(i => i.CollectBatchXml(batchXml));
				if (batchXml.Count() > 0)
				{
					batch = new XElement("xml", batchXml.ToArray());
				}
			}
			
			return batch;
		}

		/// <summary>
		/// This methods returns an XElement representation of the file that
		/// can be sent to LDC.
		/// </summary>
		/// <param name="file">The SystemFile object that
		/// we want to load the binary data from.</param>
		/// <returns>a xelement that can be sent as batchXML to LDC</returns>
		private XElement CreateFileElement(SystemFile file) 
		{
			XElement fileElement = null;
			byte[] fileBytes = file.GetData();
			if (fileBytes != null && fileBytes.Length > 0)
			{
				StringWriter stringwriter = new StringWriter();
                using (XmlTextWriter xmlTextWriter = new XmlTextWriter(stringwriter))
                {
                    xmlTextWriter.WriteStartElement("xml");
                    xmlTextWriter.WriteStartElement("file");

                    xmlTextWriter.WriteAttributeString(
                        "idfile",
                        file.Id.ToString());
                    xmlTextWriter.WriteAttributeString(
                        "filetype",
                        file.FileType.Id.ToString()
                    );

                    xmlTextWriter.WriteAttributeString(
                        "xmlns:dt",
                        "urn:schemas-microsoft-com:datatypes");
                    xmlTextWriter.WriteAttributeString(
                        "dt:dt",
                        "bin.base64"
                    );

                    xmlTextWriter.WriteBase64(fileBytes, 0, fileBytes.Length);

                    xmlTextWriter.WriteEndElement();

                    xmlTextWriter.WriteEndElement();
                }

				fileElement = XElement.Parse(stringwriter.ToString());
			}

			return fileElement;
		}

		/// <summary>
		/// This methods returns an XElement representation of the file that
		/// can be sent to LDC.
		/// </summary>
		/// <param name="file">The File object that
		/// we want to load the binary data from.</param>
		/// <returns>a xelement that can be sent as batchXML to LDC</returns>
		private XElement CreateFileElement(File file) 
		{
			XElement fileElement = null;
			if (file != null)
			{
				byte[] fileBytes = file.Data;
				if (fileBytes != null && fileBytes.Length > 0)
				{
					StringWriter stringwriter = new StringWriter();
                    using (XmlTextWriter xmlTextWriter = new XmlTextWriter(stringwriter))
                    {
                        xmlTextWriter.WriteStartElement("xml");
                        xmlTextWriter.WriteStartElement("file");

                        xmlTextWriter.WriteAttributeString(
                            "idfile",
                            file.Id.ToString());
                        xmlTextWriter.WriteAttributeString(
                            "filetype",
                            file.FileType.Id.ToString()
                        );

                        xmlTextWriter.WriteAttributeString(
                            "xmlns:dt",
                            "urn:schemas-microsoft-com:datatypes");
                        xmlTextWriter.WriteAttributeString(
                            "dt:dt",
                            "bin.base64"
                        );

                        xmlTextWriter.WriteBase64(fileBytes, 0, fileBytes.Length);

                        xmlTextWriter.WriteEndElement();

                        xmlTextWriter.WriteEndElement();
                    }

					fileElement = XElement.Parse(stringwriter.ToString());
				}
			}

			return fileElement;
		}

		/// <summary>
		/// This method creates a XML element that contains information about
		/// deleted members that should be included in the batch.
		/// </summary>		
		/// <returns>A XML element containing information member-items in the batch that should 
		/// be deleted.</returns>
		private XElement CreateDeleteMemberBatchElement()
		{
			XElement batch = new XElement("xml");

			IEnumerable<IDeletedMemberBatchItem> items = this._deletedItems
				.Where(i => i is IDeletedMemberBatchItem)
				.Select(i => i as IDeletedMemberBatchItem);

			
			foreach(IDeletedMemberBatchItem item in items)
			{
				XElement element = item.DeletedMemberBatchXml;
				if (element != null)
				{
					batch.Add(element);
				}
			}

			return batch.Nodes().Count() > 0 ? batch : null;
		}


        /// <summary>
        /// Called when the execution of the batch fails. Nothing is dumped.
        /// </summary>
        /// <param name="exception">The exception that caused the failure.</param>
        private void DumpXml(Exception exception)
		{
		}

		#endregion Methods

		#region ISimpleBatch Members

		/// <summary>
		/// Gets a value indicating whether this instance is executed.
		/// A batch instance is only executed once.
		/// <c>true</c> if this instance is executed; otherwise, <c>false</c>.
		/// </summary>
		public bool IsExecuted { get; private set; }

		/// <summary>
		/// Gets a value indicating whether [refresh is required].
		/// <c>true</c> if [refresh is required]; otherwise, <c>false</c>.
		/// </summary>
		public bool RefreshIsRequired { get; private set;}

		/// <summary>
		/// Triggers execution of all collected data, both attributed 
		/// and transient, and reports success or failure.
		/// </summary>
		public void Execute() 
		{
			_log.DebugFormat(
                "Executing batch of items. [count={0}]",
                _items.Count);

			this.ExecuteItems();

			try 
			{			
				_log.DebugFormat(
                        "Executing batch of attributed items. " +
                        "[added={0}, deleted={1}, updated={2}]",
                        _addedItems.Count,
                        _deletedItems.Count,
                        _updatedItems.Count);
			
				this.ExecuteDelete();
				this.ExecuteAddAndUpdate();
			}
			catch (Exception exception)													
			{
				this.DumpXml(exception);				
				throw new ExecuteBatchException(exception);
			}

			this.IsExecuted = true;
		}

		/// <summary>
		/// This methods adds the newly created objects and files in the batch to
		/// the database and updates its id:s.
		/// </summary>
		private void ExecuteAdd()
		{
			Data.Components.Wrapper.Database database = null;

			Data.Components.Wrapper.File file = null;

			try 
			{	
				XElement addBatch = this.CreateBatchElement(ItemState.New);
				int addedFileCount = 0;
				if (addBatch != null)
				{
					database = new Data.Components.Wrapper.Database();
					database.Server = this.Database.Server;
					database.SessionIdentifier 
						= this.Database.SessionId;

					database.UpdateMode = Nordalix.LDC.Interop.ldcUpdateModeEnum.ldcUpdateSynch;

					database.AddDatabase(addBatch.ToString());

					foreach (SystemFile sfile in this._addedSystemFiles)
					{
						XElement fileElement = this.CreateFileElement(sfile);
						if (fileElement != null)
						{
							database.UpdateFile(fileElement.ToString());
							
							addedFileCount++;
						}
					}

					XDocument newXML = XDocument.Parse(database.UpdateBatch2());
					foreach (XElement record in newXML.Element("xml").Descendants("record"))
					{
						int id = record.GetAttributeValueInt("idnew", 0);
						int tempId = record.GetAttributeValueInt("idold", 0);

						string tableName = record.GetAttributeValueString("table");

						AttributedItem item = this.LookupAttributeItem(this._addedItems, tableName, tempId);

						if (item != null)
						{
							item.ApplyNewId(tempId, id);
						}												
					}

					this.RefreshIsRequired = true;

					_log.DebugFormat(
                        "Added {0} attributed item(s) and {1} system file(s).",
                        addBatch.Nodes().Count(), addedFileCount);
				}
					
				if (this._addedFiles.Count > 0)
				{
					file = new Data.Components.Wrapper.File();
					file.Server = this.Database.Server;
					file.SessionIdentifier = this.Database.SessionId;

					int addedObjectFileCount = 0;
					foreach (File objectFile in this._addedFiles)
					{
						List<XElement> objectFileXmlList = new List<XElement>();
						objectFile.CollectBatchXml(objectFileXmlList);

						if (objectFileXmlList.Count() > 0)
						{
							XElement objectFileXml = new XElement("xml", objectFileXmlList.ToArray());

							object id = null;
							object tempId = null;

							file.AddFile(objectFileXml.ToString(), Type.Missing, ref id, ref tempId);

							int newId = 0;

							if (id != null && Int32.TryParse(id.ToString(), out newId))
							{
								objectFile.ApplyNewId(objectFile.Id, newId);
							}
	
							addedObjectFileCount++;
						}

					}
					
					this.RefreshIsRequired = true;

					_log.DebugFormat(
                        "Added {0} file(s).", addedObjectFileCount);
				}
			} 
			finally 
			{
				if (database != null)
				{
					database.Destroy();
				}

				if (file != null) 
				{
					file.Destroy();
				}
			}
		}

		/// <summary>
		/// This method adds all newly created and updates all modified objects and
		/// files in the batch in the database. It usues UpdateBatch2() to
		/// be able to update database id:s in the batch.
		/// </summary>
		private void ExecuteAddAndUpdate()
		{
			Data.Components.Wrapper.Database database = null;

			Data.Components.Wrapper.File file = null;

			try 
			{		
				// Creates collections containing object information
				XElement addBatch = this.CreateBatchElement(ItemState.New);
				XElement updateBatch = this.CreateBatchElement(ItemState.Modified);

				int addedFileCount = 0;
				int updatedFileCount = 0;
				int addedObjectCount = 0;
				int updatedObjectCount = 0;
				
				if (addBatch != null || updateBatch != null)
				{
					database = new Data.Components.Wrapper.Database();					
					database.Server = this.Database.Server;
                    database.SessionIdentifier 
						= this.Database.SessionId;
					
					database.UpdateMode = Nordalix.LDC.Interop.ldcUpdateModeEnum.ldcUpdateSynch;

					if (addBatch != null)
					{
						database.AddDatabase(addBatch.ToString());
						addedObjectCount = addBatch.Nodes().Count();
					}

					if (updateBatch != null)
					{
						
						database.UpdateDatabase(updateBatch.ToString());
						updatedObjectCount = updateBatch.Nodes().Count();
					}
					
					foreach (SystemFile sfile in this._addedSystemFiles)
					{
						XElement fileElement = this.CreateFileElement(sfile);
						if (fileElement != null)
						{
							database.UpdateFile(fileElement.ToString());
							
							addedFileCount++;
						}
					}

					foreach (SystemFile sfile in this._updatedSystemFiles)
					{
						XElement fileElement = this.CreateFileElement(sfile);
						if (fileElement != null)
						{
							database.UpdateFile(fileElement.ToString());
							
							updatedFileCount++;
						}
					}

					XDocument newXML = XDocument.Parse(database.UpdateBatch2());

					if (addBatch != null) {
						foreach (XElement record in newXML.Element("xml").Descendants("record"))
						{
							int id = record.GetAttributeValueInt("idnew", 0);
							int tempId = record.GetAttributeValueInt("idold", 0);

							string tableName = record.GetAttributeValueString("table");

							AttributedItem item = this.LookupAttributeItem(this._addedItems, tableName, tempId);

							if (item != null)
							{
								item.ApplyNewId(tempId, id);
							}												
						}
					}

					this.RefreshIsRequired = true;

					_log.DebugFormat(
                        "Added {0} attributed item(s), updated {1} attributed " +
                        "item(s), added {2} system file(s) and updated {3} " +
                        "system file(s).",
                        addedObjectCount,
                        updatedObjectCount,
                        addedFileCount,
                        updatedFileCount
                    );
				}
				
				#region File update

				if (this._addedFiles.Count > 0 || this._updatedFiles.Count > 0)
				{
					file = new Data.Components.Wrapper.File();					
					file.Server = this.Database.Server;
                    file.SessionIdentifier
						= this.Database.SessionId;

					int addedObjectFileCount = 0;
					int updatedObjectFileCount = 0;
					foreach (File objectFile in this._addedFiles)
					{
						List<XElement> objectFileXmlList = new List<XElement>();
						objectFile.CollectBatchXml(objectFileXmlList);

						if (objectFileXmlList.Count() > 0)
						{
							XElement objectFileXml = new XElement("xml", objectFileXmlList.ToArray());

							object id = null;
							object tempId = null;

							file.AddFile(objectFileXml.ToString(), Type.Missing, ref id, ref tempId);

							int newId = 0;

							if (id != null && Int32.TryParse(id.ToString(),out newId))
							{
								objectFile.ApplyNewId(objectFile.Id, newId);
							}
	
							addedObjectFileCount++;
						}

					}

					foreach (File objectFile in this._updatedFiles)
					{
						List<XElement> objectFileXmlList = new List<XElement>();
						objectFile.CollectBatchXml(objectFileXmlList);

						if (objectFileXmlList.Count() > 0)
						{
							XElement objectFileXml = new XElement("xml", objectFileXmlList.ToArray());
						
							object id = null;
							object tempId = null;

							file.UpdateFile(objectFileXml.ToString(), Type.Missing, ref id, ref tempId);

							updatedObjectFileCount++;
						}
		
					}
					
					this.RefreshIsRequired = true;

					_log.DebugFormat("Added {0} file(s) and updated {1} file(s).", 
						addedObjectFileCount, updatedObjectFileCount);
				}

				#endregion File update
			} 
			finally 
			{
				if (database != null)
				{
					database.Destroy();
				}
				if (file != null)
				{
					file.Destroy();
				}
			}
		}

		/// <summary>
		/// This method deletes all deleted database objects and/or relations that
		/// has been registed to the batch.
		/// </summary>
		private void ExecuteDelete()
		{
			Data.Components.Wrapper.Database database = null;
			Data.Components.Wrapper.File file = null;

			try 
			{							
				XElement deleteMemberBatch = this.CreateDeleteMemberBatchElement();

				XElement deleteBatch = this.CreateBatchElement(ItemState.Deleted);

				if (deleteMemberBatch != null || deleteBatch != null)
				{
					database = new Data.Components.Wrapper.Database();
					database.Server = this.Database.Server;
                    database.SessionIdentifier 
                        = this.Database.SessionId;

					database.UpdateMode = Nordalix.LDC.Interop.ldcUpdateModeEnum.ldcUpdateSynch;

					if (deleteMemberBatch != null)
					{
						database.RemoveMember(deleteMemberBatch.ToString());
					}

					if (deleteBatch != null)
					{
						database.RemoveDatabase(deleteBatch.ToString());
						
					}

					database.UpdateBatch2();		

					if (deleteMemberBatch != null)
					{					
						_log.DebugFormat(
                            "Removed {0} group members.",
                            deleteMemberBatch.Nodes().Count());
					}

					if (deleteBatch != null)
					{						
						_log.DebugFormat(
                            "Removed {0} attributed items.",
                            deleteBatch.Nodes().Count());
					}

					this.RefreshIsRequired = true;
				}


				#region File deletion
				
				if (this._deletedFiles.Count > 0)
				{
					file = new Data.Components.Wrapper.File();
					file.Server = this.Database.Server;
					file.SessionIdentifier 
                        = this.Database.SessionId;
					
					int count = 0;
					foreach (File objectFile in this._deletedFiles)
					{
						file.RemoveFile(objectFile.Id, Type.Missing);
						count++;
					}
					
					this.RefreshIsRequired = true;

					_log.DebugFormat(
                        "Removed {0} file(s).", count);
				}

				#endregion File deletion

			} 
			finally 
			{
				if (database != null)
				{
					database.Destroy();
				}

				if (file != null)
				{
					file.Destroy();
				}
			}
		}

		/// <summary>
		/// This methods goes through all items added to the batch and executes
		/// them.
		/// </summary>
		private void ExecuteItems()
		{
			
			foreach (Item item in this._items)
			{							
				if (item.Execute(this))
				{
					this.RefreshIsRequired = true;				 
				}
			}

		}

		/// <summary>
		/// This method updates all updated database objects and files in the batch
		/// in one single server call.
		/// </summary>
		private void ExecuteUpdate()
		{
			Data.Components.Wrapper.Database database = null;

			Data.Components.Wrapper.File file = null;

			try
			{
				XElement batch = this.CreateBatchElement(ItemState.Modified);
				int updatedFileCount = 0;
				if (batch != null)
				{					
					database = new Data.Components.Wrapper.Database();					
					database.Server = this.Database.Server;
                    database.SessionIdentifier 
						= this.Database.SessionId;

					database.UpdateMode = Nordalix.LDC.Interop.ldcUpdateModeEnum.ldcUpdateSynch;

					database.UpdateDatabase(batch.ToString());

					foreach (SystemFile sfile in this._updatedSystemFiles)
					{
						XElement fileElement = this.CreateFileElement(sfile);
						if (fileElement != null)
						{
							database.UpdateFile(fileElement.ToString());
							
							updatedFileCount++;
						}
					}

					database.UpdateBatch2();		

					this.RefreshIsRequired = true;

					_log.DebugFormat("Updated {0} attributed item(s) and {1} " +
                        "system file(s).", batch.Nodes().Count(), updatedFileCount);
				}

				if (this._updatedFiles.Count > 0)
				{
					file = new Data.Components.Wrapper.File();
					file.Server = this.Database.Server;
                    file.SessionIdentifier
						= this.Database.SessionId;

					int count = 0;
					foreach (File objectFile in this._updatedFiles)
					{
						List<XElement> objectFileXmlList = new List<XElement>();
						objectFile.CollectBatchXml(objectFileXmlList);

						if (objectFileXmlList.Count() > 0)
						{
							XElement objectFileXml = new XElement("xml", objectFileXmlList.ToArray());
						
							object id = null;
							object tempId = null;

							file.UpdateFile(objectFileXml.ToString(), Type.Missing, ref id, ref tempId);
							
							count++;
						}
					}
					
					this.RefreshIsRequired = true;
				
					_log.DebugFormat(
                        "Updated {0} file(s).", count);
				}
			} 
			finally 
			{
				if (database != null)
				{
					database.Destroy();
				}

				if (file != null)
				{
					file.Destroy();
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is empty or not.
		/// <c>true</c> if this instance is empty; otherwise, <c>false</c>.
		/// </summary>
		public bool IsEmpty
		{
			get
			{
				if (this._addedFiles.Count > 0) return false;
				if (this._deletedFiles.Count > 0) return false;
				if (this._updatedFiles.Count > 0) return false;

				if (this._addedItems.Count > 0) return false;
				if (this._deletedItems.Count > 0) return false;
				if (this._updatedItems.Count > 0) return false;
				
				if (this._items.Count > 0) return false;

				return true;
			}
		}
      
		/// <summary>
		/// Adds an item to the batch
		/// </summary>
		/// <param name="item">Object to be added to the batch, which 
		/// can be of type File, IBatchItem or Item.</param>
		internal void AddItem(dynamic item) 
		{
			ItemState state = ItemState.Undefined;

            if (item is File)
            {
                state = ((File)item).State;
                
                if (state == ItemState.Deleted && !_deletedFiles.Contains(item))
				{
					_deletedFiles.Add(item as File);
				}
                else if (state == ItemState.Modified && !_updatedFiles.Contains(item))
				{
					_updatedFiles.Add(item as File);
				}
                else if (state == ItemState.New && !_addedFiles.Contains(item))
				{
					_addedFiles.Add(item as File);
				}
				else
				{
					return;
				}

				if (item is AttributedItem)
				{
					_log.DebugFormat(
                        "Added batch item. [owner=file, id={0}, state={1}]",
                        item.Id,
                        item.State.ToString().ToLower());
				}
            }
			else if (item is IBatchItem)
			{
				state = ((IBatchItem)item).State;

				if (state == ItemState.Deleted && !_deletedItems.Contains(item))
				{
					_deletedItems.Add(item);
				}
				else if (state == ItemState.Modified && !_updatedItems.Contains(item))
				{
					_updatedItems.Add(item);
				}
				else if (state == ItemState.New && !_addedItems.Contains(item))
				{
					_addedItems.Add(item);
				}
				else
				{
					return;
				}

				if (item is AttributedItem)
				{
					_log.DebugFormat(
                        "Added batch item. [owner={0}, id={1}, state={2}]",
                        ((AttributedItem)item).Owner,
                        ((AttributedItem)item).Id,
                        ((AttributedItem)item).State.ToString().ToLower());
				}
			}
			else if (item is Item) 
			{
				if (!_items.Contains(item as Item))
				{
					_items.Add(item as Item);
				}
				else
				{
					return;
				}
				
				_log.DebugFormat(
                    "Added item. [owner={0}, id={1}, state={2}]",
                    item.Owner,
                    item.Id,
                    item.State.ToString().ToLower());
			}
			else
			{
				throw new System.ArgumentException("item is of unsupported type.");
			}
		}

		/// <summary>
		/// Adds a number of system files to the batch.
		/// </summary>
		/// <param name="state">The state of the files
		/// (ItemState.New or ItemState.Modified).</param>
		/// <param name="files">The collection of system files to add.</param>
		internal void AddItems(ItemState state, IEnumerable<SystemFile> files)
		{
			if (files == null || files.Count() == 0)
			{
				return;
			}

			if (state == ItemState.New || state == ItemState.Modified)
			{
				foreach (SystemFile file in files)
				{
					if (file != null)
					{
						if (state == ItemState.New && !this._addedSystemFiles.Contains(file))
						{
							this._addedSystemFiles.Add(file);
						}
						else if (state == ItemState.Modified && !this._updatedSystemFiles.Contains(file))
						{
							this._updatedSystemFiles.Add(file);
						}
					}
				}
			}			
		}

		/// <summary>
		/// Determines whether the specified item exists in the batch.
		/// </summary>
		/// <param name="item">The item that should be tested for.</param>
		/// <returns>
		/// 	<c>true</c> if the specified item exists; otherwise, <c>false</c>.
		/// </returns>
		public bool Contains(dynamic item)
		{
			if (item is File) 
			{
				if (this._addedFiles.Contains(item))
				{
					return true;
				}
				
				if (this._updatedFiles.Contains(item))
				{
					return true;
				}
				
				if (this._deletedFiles.Contains(item))
				{
					return true;
				}
			}
			else if (item is IBatchItem)
			{
				if (this._addedItems.Contains(item))
				{
					return true;
				}
				
				if (this._updatedItems.Contains(item))
				{
					return true;
				}
				
				if (this._deletedItems.Contains(item))
				{
					return true;
				}
			}
			else if(item is Item)
			{
				return this._items.Contains(item);
			}
	
			return false;
		}

		/// <summary>
		/// Looks up the attribute item.
		/// </summary>
		/// <param name="items">The items to search.</param>
		/// <param name="owner">The owner.</param>
		/// <param name="id">The id.</param>
		/// <returns>The matching attributed item, or <c>null</c> if none is found.</returns>
		private AttributedItem LookupAttributeItem(List<dynamic> items, string owner, int id)
		{
			if (items == null)
			{
				return null;
			}

			AttributedItem attributedItem = items
                        .Where(i => i is AttributedItem)
						.FirstOrDefault(
						i =>
						{
							return i.Owner == owner &&
								i.Id == id;
						});

			return attributedItem;
		}

		/// <summary>
		/// This method creates XML from the batch items contained within the batch.
		/// </summary>
		/// <value>The Xml.</value>
		public System.Xml.Linq.XElement Xml
		{
			get
			{
				System.Xml.Linq.XElement xml = new System.Xml.Linq.XElement("batch");

				XElement child = this.CreateDeleteMemberBatchElement();							

				if (child != null)
				{
					xml.Add(child);
				}

				child = this.CreateBatchElement(ItemState.Deleted);
				if (child != null)
				{
					xml.Add(child);
				}
				
				child = this.CreateBatchElement(ItemState.New);
				if (child != null)
				{
					xml.Add(child);
				}
			
				child = this.CreateBatchElement(ItemState.Modified);
				if (child != null)
				{
					xml.Add(child);
				}

				return xml;
			}
		}
		#endregion ISimpleBatch Members
	}
}
