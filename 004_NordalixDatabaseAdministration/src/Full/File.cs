/*
 * Base for one stored file record whose attributes come from the database's file XML. Its binary
 * content is kept apart from the attributes and reached only through Data, which fetches it from
 * the database on first read and may cache it. A new file gets a fresh id and the New state, while
 * one built from an element keeps its idfile and must match the subclass's file type. When saving,
 * GetBatchXml writes the changed or creatable attributes and, when content is in memory, the
 * content as base64 element text. Load and Save copy the content from or to a disk file.
 */
namespace Nordalix.Database.Administration.Full
{
	#region Usings

	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.IO;
	using System.Xml;
	using System.Xml.Linq;
	using Nordalix.Database.Administration.Core;
    using Nordalix.Database.Administration.Core.Meta;
	using Nordalix.Database.Administration.Core.Utils;
	using Nordalix.Database.Administration.Full.Meta;

	#endregion

	public abstract class File : AttributedItem
	{
		#region Fields (2)

		/// <summary>
		/// Content held in memory; it only means something while _isLoaded is true.
		/// </summary>
		private byte[] _data;
		/// <summary>
		/// True when _data reflects the content: the setter sets it, as does a fetch that is cached
		/// or returns nothing, and Refresh recomputes it.
		/// </summary>
		private bool _isLoaded;

		#endregion

		#region Constructors (2)

		internal File(
			Database database,
			object collection)
			: base(database, collection)
		{
			// The expected type comes from the subclass's FileTypeId and feeds the metadata key
			// used for this file's attributes.
			this.FileType = this.Database.FileTypes.Lookup(FileTypeId);
			this.MetadataKey = new AttributeMetadataKey("file", FileType);
			this.Id = IdProvider.GetNextId();
			this.State = ItemState.New;
		}

		internal File(
			Database database,
			object collection,
			XElement element)
			: base(database, collection)
		{
			if (element == null)
			{
				throw new ArgumentException(
					"element must be specifed.");
			}

			// Looked up before validation so the mismatch message can name the expected type.
			this.FileType = this.Database.FileTypes.Lookup(FileTypeId);

			FileType fileType = this.Database.FileTypes.Lookup(element.GetAttributeValueInt("filetype", 0));
			// A missing filetype falls back to 0, and any element whose type id the database does
			// not know is rejected.
			if (fileType == null)
			{
				throw new ArgumentException("element does not specify a file type.");
			}

			if (fileType.Id != FileTypeId)
			{
				throw new ArgumentException(string.Format(
					"element does not represent file type '{0}' but file type '{1}' was expected.", 
					fileType.Name, 
					this.FileType.Name));
			}

			this.MetadataKey = new AttributeMetadataKey("file", FileType);

			OwnerElement = element;

			this.Id = element.GetAttributeValueInt("idfile", 0);
			// Files read from an element start Undefined, so GetBatchXml emits nothing for them
			// until their state changes.
			this.State = ItemState.Undefined;
		}

		#endregion

		#region Properties (6)

		/// <summary>
		/// Subclasses return false to keep content out of memory, in which case every Data read of
		/// non-empty content goes back to the database.
		/// </summary>
		protected virtual bool CacheData
		{
			get { return true; }
		}

		public byte[] Data
		{
			get
			{
				// Uses the cached content if it is loaded, otherwise fetches from the database for
				// a positive id, and always returns an array, empty instead of null.
				byte[] data = null;

				if (this._isLoaded)
				{
					data = this._data;
				}
				else if (this.Id > 0)
				{
					data = this.Database.GetFileData(this.Id);
					if (this.CacheData)
					{
						this._data = data;
					}

					// Empty or missing content counts as loaded even without caching, so later
					// reads skip the fetch; non-empty uncached content is fetched on every read.
					if (this.CacheData || data == null || data.Length == 0)
					{
						this._isLoaded = true;
					}
				}

				if (data == null)
				{
					return new byte[0];
				}

				return data;
			}
			set
			{
				// Marks the content as loaded so GetBatchXml embeds it. Assigning an array other
				// than the held one marks the file Modified, while assigning null when nothing is
				// held keeps the state.
				this._isLoaded = true;
				if (this._data != null)
				{
					if (!this._data.Equals(value))
					{
						this.State = ItemState.Modified;
					}
				}
				else if (value != null && !value.Equals(this._data))
				{
					this.State = ItemState.Modified;
				}

				this._data = value;
			}
		}

		protected abstract int FileTypeId
		{
			get;
		}

		public FileType FileType
		{
			get;
			private set;
		}

		public bool IsEmpty
		{
			get
			{
				// Reading this may fetch the content from the database.
				return this.Data.Length == 0;
			}
		}

		public override string Owner
		{
			get
			{
				return "file";
			}
		}

		#endregion

		#region Methods (9)

		public override Core.Attribute Attribute(string name)
		{
			// The content is never exposed as an attribute; Data is the only way to reach it.
			if (string.Compare(name, "data", true) == 0)
			{
				return null;
			}
			return base.Attribute(name);
		}

		protected override bool FinalizeLoadedAttribute(Attribute attribute)
		{
			var ok = base.FinalizeLoadedAttribute(attribute);

			if (ok &&
				this.State == ItemState.New &&
				string.Compare(attribute.Metadata.Name, "guid", true) == 0)
			{
				// Only for new files: a blank guid receives a fresh upper-case GUID wrapped in
				// braces.
				if (attribute.Value == null ||
					string.IsNullOrWhiteSpace(attribute.Value.ToString()))
				{
					attribute.SetValue(
						string.Format(
						"{{{0}}}",
						System.Guid.NewGuid().ToString().ToUpper()),
						false);
				}
			}

			return ok;
		}

		protected override bool FinalizeNewXml(XElement element)
		{
			bool ok = base.FinalizeNewXml(element);
			if (ok && 
				element.Attribute("filetype") == null)
			{
				// Ensures the saved record always states its file type.
				element.Add(new XAttribute("filetype", this.FileTypeId));
			}

			return ok;
		}

		protected override XElement GetBatchXml(List<XElement> batch)
		{
			// Deleted files use the base form, New and Modified files are written with an
			// XmlTextWriter and parsed back, and every other state yields null.
			ItemState state = this.State;

			XElement element = null;
			switch (state)
			{
				case ItemState.Deleted:
					element = base.GetBatchXml(batch);
					break;

				case ItemState.Modified:
				case ItemState.New:

					StringWriter sw = new StringWriter();
					using (XmlTextWriter writer = new XmlTextWriter(sw))
					{
						writer.WriteStartElement("file");
						string value;

						// Modified files send only dirty, writable attributes, and locale strings
						// are left out.
						if (state == ItemState.Modified)
						{
							foreach (Attribute attribute in this)
							{
								if (attribute.IsDirty && attribute.IsWritable)
								{
									// No localization
									value = "undefined";

									// value is preset before this, so the log still shows a value
									// when ToString throws.
									try
									{
										if (!attribute.Metadata.IsLocaleString)
										{
											value = attribute.ToString();
											writer.WriteAttributeString(attribute.Metadata.Name, value);
										}
									}
									catch (Exception ex)
									{
										Log.ErrorFormat(
											"Failed to add the modified attribute. [owner=file, id={0}, name={1}, value={2}]\n{3}",
											this.Id,
											attribute.Metadata.Name,
											value,
											ex.Message);

										// Rethrown after logging, so one bad attribute aborts
										// building this file's XML.
										throw;
									}
								}
							}

						}
						else
						{
							foreach (Attribute attribute in this)
							{
								// New files write every attribute allowed at creation or update
								// except the content, which follows as element text.
								if (string.Compare(attribute.Metadata.Name, "data", true) != 0)
								{
									if (attribute.Metadata.InCreation ||
										attribute.Metadata.Updateable)
									{
										try
										{
											// Workaround to get locale strings attribute saved properly
											if (attribute.Metadata.IsLocaleString)
											{
												writer.WriteAttributeString(attribute.Metadata.Name, 
													attribute.ToString());
											}
											else if (attribute.Metadata.IsCategory)
											{
												writer.WriteAttributeString(attribute.Metadata.Name,
													attribute.ToString());
											}
											else if (attribute.Metadata.HasOptions)
											{
												writer.WriteAttributeString(attribute.Metadata.Name,
													attribute.ToString());
											}
											else if (attribute.Metadata.IsPolicy)
											{
												// A policy is saved by its id, and a value that is
												// not an IPolicy writes nothing.
												var policy = attribute.Value as IPolicy;
												if (policy != null)
												{
													writer.WriteAttributeString(attribute.Metadata.Name,
														policy.Id.ToString());
												}
											}
											else if (string.Compare(
												attribute.ToString(),
												attribute.Metadata.DefaultValueToString(),
												false) != 0)
											{
												// Other attributes are written only when their text
												// differs, case-sensitively, from the default's
												// text.
												writer.WriteAttributeString(attribute.Metadata.Name,
													attribute.ToString());
											}
										}
										catch (Exception ex)
										{
											Log.ErrorFormat(
												"Failed to add the attribute. [owner=file, id={0}, name={1}]\n{2}",
												this.Id,
												attribute.Metadata.Name,
												ex.Message);

											throw;
										}
									}
								}
							}
						}

						// Content held in memory is embedded as base64 with a dt:dt type marker.
						// Without it, content is fetched through Data only when the database
						// version is below 1810; otherwise the element carries none.
						if (this._isLoaded)
						{
							writer.WriteAttributeString("xmlns:dt", "urn:schemas-microsoft-com:datatypes");
							writer.WriteAttributeString("dt:dt", "bin.base64");

							if (this._data != null)
							{
								writer.WriteBase64(this._data, 0, this._data.Length);
							}
							else
							{
								writer.WriteBase64(new byte[0], 0, 0);
							}
						}
						else if (Database.Version < 1810)
						{
							writer.WriteAttributeString("xmlns:dt", "urn:schemas-microsoft-com:datatypes");
							writer.WriteAttributeString("dt:dt", "bin.base64");

							byte[] data = this.Data;
							if (data != null)
							{
								writer.WriteBase64(data, 0, data.Length);
							}
							else
							{
								writer.WriteBase64(new byte[0], 0, 0);
							}
						}

						writer.WriteEndElement();
					}

					// A false result from the finalize step discards the element, and null is
					// returned.
					element = XElement.Parse(sw.ToString());
					if (state == ItemState.New)
					{
						if (!FinalizeNewXml(element))
						{
							element = null;
						}
					}
					else if (state == ItemState.Modified)
					{
						if (!FinalizeUpdateXml(element))
						{
							element = null;
						}
					}

					break;

				// These states have nothing to save and return null.
				case ItemState.Compiled:

				case ItemState.Invalid:
				case ItemState.Undefined:
					break;
			}

			return element;
		}

		internal override bool IsAttributeReadable(string name)
		{
			// Content is never read through attributes, whatever the base allows.
			bool ok = base.IsAttributeReadable(name);

			if (ok && 
				string.Compare(name, "data", true) == 0)
			{
				ok = false;
			}
			return ok;
		}

		internal override bool IsAttributeWriteable(string name)
		{
			// Content is never written through attributes either.
			bool ok = base.IsAttributeWriteable(name);

			if (ok && 
				string.Compare(name, "data", true) == 0)
			{
				ok = false;
			}
			return ok;
		}

		public virtual void Load(string filename)
		{
			// Throws FileNotFoundException when the path does not exist.
			if (!System.IO.File.Exists(filename))
			{
				throw new System.IO.FileNotFoundException();
			}

			byte[] data = null;
			using (FileStream fs = new FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read))
			{
				if (fs.Length > 0)
				{
					data = new byte[fs.Length];
					fs.Read(data, 0, (int)fs.Length);
				}
			}

			// An empty disk file sets null, which marks the file Modified only if content was held
			// before.
			this.Data = data;
		}

		internal override void Refresh(XElement element)
		{
			base.Refresh(element);

			// Uncached content is dropped, and the content counts as loaded only when non-empty
			// bytes remain, so empty or dropped content is fetched again on the next read.
			if (!this.CacheData)
			{
				_data = null;
			}

			_isLoaded = _data != null && _data.Length > 0;
		}

		public virtual void Save(string filename)
		{
			FileInfo fi = new FileInfo(filename);
			int cnt;

			// A missing directory is created and then polled up to 20 times at 100 ms, about two
			// seconds, until it appears.
			if (!Directory.Exists(fi.Directory.FullName))
			{
				Directory.CreateDirectory(fi.Directory.FullName);

				/* hack */
				cnt = 0;
				while (cnt++ < 20 && !Directory.Exists(fi.Directory.FullName))
				{
					System.Threading.Thread.Sleep(100);
				}
			}

			// Data may fetch from the database. FileMode.Create overwrites an existing file, and
			// empty content leaves a zero-length file.
			byte[] data = this.Data;
			using (FileStream fs = new FileStream(fi.FullName, FileMode.Create, FileAccess.Write))
			{
				if (data != null && data.Length > 0)
				{
					fs.Write(data, 0, data.Length);
				}
			}
		}

		#endregion 
	}
}
