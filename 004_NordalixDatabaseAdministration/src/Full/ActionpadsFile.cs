using System;
using System.Linq;
using Nordalix.Database.Administration.Core;
using System.Xml.Linq;
using Nordalix.Database.Administration.Core.Utils;

namespace Nordalix.Database.Administration.Full
{
	/// <summary>
	/// Represents an actionpad folder file (/system/actionpads/file).
	/// </summary>
	public class ActionpadsFile : File
	{
		/// <summary>
		/// Iniitalizes a new instance of ActionpadsFile class.
		/// </summary>
		internal ActionpadsFile(Database database)
			: base(database, null)
		{
			var files = this.Database.FileStructure.Elements("file").Where(
				(f) => f.GetAttributeValueInt("filetype", 0) == this.FileTypeId);
			XElement element = null;

			if (files.Count() > 1)
			{
				element = files.FirstOrDefault();
			}
			else if (files.Count() == 1)
			{
				element = files.ElementAt(0);
			}

			if (element != null)
			{
				this.OwnerElement = element;
				this.Id = element.GetAttributeValueInt("idfile", 0);
				this.State = ItemState.Undefined;
			}
			else
			{
				this.Id = IdProvider.GetNextId();
				this.State = ItemState.New;
			}
		}

		/// <summary>
		/// Gets whether the data should be cached or not.
		/// </summary>
		protected override bool CacheData
		{
			get { return false; }
		}

		/// <summary>
		/// Gets or sets the default actionpad for the folder.
		/// </summary>
		public string DefaultActionpad
		{
			get { return this.GetAttribute("defaultactionpad"); }
			set { this.SetAttribute("defaultactionpad", value); }
		}

		/// <summary>
		/// Gets or sets the external url for the folder.
		/// </summary>
		public string ExternalUrl
		{
			get { return this.GetAttribute("externalurl"); }
			set { this.SetAttribute("externalurl", value); }
		}

		/// <summary>
		/// Gets the actionpads file type (123).
		/// </summary>
		protected override int FileTypeId
		{
			get { return 123; }
		}

		/// <summary>
		/// Gets or sets the overview actionpad.
		/// </summary>
		public string OverviewActionpad
		{
			get { return this.GetAttribute("overviewactionpad"); }
			set { this.SetAttribute("overviewactionpad", value); }
		}

		/// <summary>
		/// Gets the actionpad path.
		/// </summary>
		public string Path
		{
			get { return this.GetAttribute("path"); }
			set { this.SetAttribute("path", value); }
		}

		/// <summary>
		/// Gets the state of the object in regards to being persisted to the database.
		/// </summary>
		public override ItemState State
		{
			get
			{
				ItemState state = base.State;
				if (state == ItemState.New && this.Data.Length == 0)
				{
					// Sometimes the database contain a file element
					// (/system/actionpads/file/folder), while the actionpads
					// folder doesn't contain any information at all. In these
					// cases the state of the object can't be set to new.
					state = ItemState.Undefined;
				}
				return state;
			}

			internal set
			{
				base.State = value;
			}
		}

		#region Base class overrides

		/// <summary>
		/// Performs extra processing on loaded attributes, if necessary.
		/// </summary>
		/// <param name="attribute">An attribute.</param>
		/// <returns>
		/// True or false determining whether the attribute is loaded or not.
		/// </returns>
		protected override bool FinalizeLoadedAttribute(Attribute attribute)
		{
			var result = base.FinalizeLoadedAttribute(attribute);

			// Resets the default value of the guid attribute. Needed when
			// creating a new /system/actionpads/file/folder element.
			if (result && base.State == ItemState.New && string.Compare(attribute.Metadata.Name, "guid", true) == 0)
			{
				attribute.SetValue(string.Empty, false);
			}

			return result;
		}

		#endregion

		private XElement GetOwnerElement()
		{
			var files = this.Database.FileStructure.Elements(
				"file").Where(
				(e) => e.GetAttributeValueInt("filetype", 0) == this.FileTypeId);

			if (files.Count() > 0)
			{
				return files.ElementAt(0);
			}

			return null;
		}

		internal override void Refresh(XElement element)
		{
			if (this.State == ItemState.New || this.State == ItemState.Modified)
			{
				// The element must be '/system/actionpads/file', and not the
				// actionpads folder (actionpad.xml).
				base.Refresh(GetOwnerElement());
			}
		}
	}
}
