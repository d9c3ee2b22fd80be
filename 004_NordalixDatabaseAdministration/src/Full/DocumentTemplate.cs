/*
 * Models a document template stored as a File, exposing its name, category, description,
 * extension, source, policy and access details as named attributes that are read and written
 * through the base class. Both constructors require the owning collection and keep it. Load lets
 * the base read the file first, then fills the extension from the file name, and the name too when
 * it is still blank.
 */
using System;
using System.IO;
using System.Xml.Linq;
using Nordalix.Database.Administration.Core.Utils;
namespace Nordalix.Database.Administration.Full
{
	public class DocumentTemplate : File
	{
		/// <summary>
		/// Last user resolved by LastAccessedBy, kept so repeated reads can skip the user lookup.
		/// </summary>
		private User _lastAccessedBy;
		protected override bool CacheData
		{
			get
			{
				return false;
			}
		}
		public string Category
		{
			get
			{
				return GetAttribute("category");
			}
			set
			{
				SetAttribute("category", value);
			}
		}
		public User CreatedBy
		{
			get
			{
				return GetAttribute("iduser", null) as User;
			}
		}
		public string Description
		{
			get
			{
				return GetAttribute("description");
			}
			set
			{
				SetAttribute("description", value);
			}
		}
		public DocumentTemplateCollection DocumentTemplates
		{
			get;
			private set;
		}
		public string FileExtension
		{
			get
			{
				return GetAttribute("fileextension");
			}
			set
			{
				SetAttribute("fileextension", value);
			}
		}
		protected override int FileTypeId
		{
			get
			{
				return 113;
			}
		}
		public DateTime? LastAccessed
		{
			get
			{
				return GetAttributeDate("lastaccesstime");
			}
		}
		public User LastAccessedBy
		{
			get
			{
				// Looks the user up again when nothing is cached or when the stored lastaccessuser
				// id no longer matches the cached user. If the lookup yields null, the next read
				// tries again.
				if (this._lastAccessedBy == null || this._lastAccessedBy.Id != GetAttribute("lastaccessuser", 0))
				{
					this._lastAccessedBy = base.Database.Users.Lookup(GetAttribute("lastaccessuser", 0));
				}
				return this._lastAccessedBy;
			}
		}
		public string Name
		{
			get
			{
				return GetAttribute("name");
			}
			set
			{
				SetAttribute("name", value);
			}
		}
		public Policy Policy
		{
			get
			{
				return GetAttribute("idpolicy", null) as Policy;
			}
			set
			{
				SetAttribute("idpolicy", value);
			}
		}
		public string Source
		{
			get
			{
				return GetAttribute("source");
			}
			set
			{
				SetAttribute("source", value);
			}
		}
		public DateTime? Timestamp
		{
			get
			{
				return GetAttributeDate("timestamp");
			}
		}
		internal DocumentTemplate(Database database, DocumentTemplateCollection documentTemplates) : base(database, documentTemplates)
		{
			if (documentTemplates == null)
			{
				throw new ArgumentException("documentTemplates must be specifed.");
			}
			this.DocumentTemplates = documentTemplates;
		}
		internal DocumentTemplate(Database database, DocumentTemplateCollection documentTemplates, XElement element) : base(database, documentTemplates, element)
		{
			if (documentTemplates == null)
			{
				throw new ArgumentException("documentTemplates must be specifed.");
			}
			this.DocumentTemplates = documentTemplates;
		}
		public override void Load(string filename)
		{
			base.Load(filename);
			FileInfo fileInfo = new FileInfo(filename);
			// For "report.docx" the extension is ".docx" and the stored value drops the dot,
			// giving "docx". A file name without an extension leaves FileExtension unchanged.
			if (!string.IsNullOrWhiteSpace(fileInfo.Extension))
			{
				this.FileExtension = fileInfo.Extension.Substring(1);
			}
			// An existing name is kept. Otherwise the extension's length is cut off the file name,
			// so "report.docx" becomes "report".
			if (string.IsNullOrWhiteSpace(this.Name) && !string.IsNullOrWhiteSpace(fileInfo.Name))
			{
				this.Name = fileInfo.Name.Substring(0, fileInfo.Name.Length - fileInfo.Extension.Length);
			}
		}
	}
}
