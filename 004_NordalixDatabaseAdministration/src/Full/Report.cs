using System;
using System.Xml.Linq;

namespace Nordalix.Database.Administration.Full
{
	public class Report : File
	{

		#region Constructors

		internal Report(Database database, ReportCollection reports) : base(database, reports)
		{
			if (reports == null)
			{
				throw new ArgumentException("reports must be specifed.");
			}

			Reports = reports;
		}

		internal Report(Database database, ReportCollection reports, XElement element) : base(database, reports, element)
		{
			if (reports == null)
			{
				throw new ArgumentException("reports must be specifed.");
			}

			Reports = reports;
		}

		#endregion // Constructors


		#region Properties

		/// <summary>
		/// A natrural language description of the report, retrieved from the report language file matching the link index.
		/// </summary>
		public string A
		{
			get
			{
				return GetAttribute("a");

			}
			set
			{
				SetAttribute("a", value);

			}
		}

		/// <summary>
		/// The type of extra data. Eg payment schedule report for quotation item.
		/// </summary>
		public string B
		{
			get
			{
				return GetAttribute("b");

			}
			set
			{
				SetAttribute("b", value);

			}
		}

		/// <summary>
		/// Extra text shown after the description on the file button.
		/// </summary>
		public string C
		{
			get
			{
				return GetAttribute("c");

			}
			set
			{
				SetAttribute("c", value);

			}
		}

		/// <summary>
		/// Cache data aswell as extracting the file.
		/// </summary>
		protected override bool CacheData
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// IUser that created the report.
		/// </summary>
		public Full.User CreatedBy
		{
			get
			{
				return GetAttribute("iduser", null) as User;
			}
		}

		/// <summary>
		/// Get the file type id.
		/// </summary>
		protected override int FileTypeId
		{
			get
			{
				return 114;
			}
		}

		/// <summary>
		/// The name of the report as used in the reportfile reports.xml
		/// </summary>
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

		/// <summary>
		/// The current policy.
		/// </summary>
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

		/// <summary>
		/// The report driver.
		/// </summary>
		public string ProgId
		{
			get
			{
				return GetAttribute("progid");

			}
			set
			{
				SetAttribute("progid", value);

			}
		}

		/// <summary>
		/// Collection that the report belongs to.
		/// </summary>
		public ReportCollection Reports
		{
			get;
			private set;
		}

		/// <summary>
		/// Timestmap when the report was last created.
		/// </summary>
		public DateTime? Timestamp
		{
			get
			{
				return GetAttributeDate("timestamp");
			}
		}

		#endregion // Properties
	}
}
