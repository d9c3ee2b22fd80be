/*
 * Lists Windows domains and searches their users and groups through the server's engine wrapper,
 * and turns a textual SID into an account name and domain with the Win32 LookupAccountSid call.
 * Every engine-backed member opens a fresh wrapper on the open database's server and session,
 * parses the XML string it returns, and destroys the wrapper in a finally block. FindGroups and
 * FindUsers first resolve the target through FindDomain, which reads the cached Domains list, and
 * only then query the engine. CreateGroupFromSid converts the SID text to its binary layout with
 * ConvertSIDText2Binary and the Extract string helper before the native lookup.
 */
using Nordalix.Data.Components.Wrapper;
using Nordalix.Database.Administration.Core;
using Nordalix.Database.Administration.Core.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.Linq;

namespace Nordalix.Database.Administration.Full
{
	#region Active directory
	/// <summary>
	/// Administration of Windows Active Directory.
	/// </summary>
	public class ActiveDirectory
	{
		#region Fields
		/// <summary>
		/// Win32 result codes that CreateGroupFromSid compares against Marshal.GetLastWin32Error;
		/// 122 means a name buffer was too small and the needed size was written back into its
		/// count.
		/// </summary>
		private const int NO_ERROR = 0;
		private const int ERROR_INSUFFICIENT_BUFFER = 122;
		/// <summary>
		/// Cache behind Domains; it stays null until a read completes, so a read that throws is
		/// tried again on the next access.
		/// </summary>
		private Core.WindowsDomain[] _domains = null;
		#endregion

		#region Methods
		/// <summary>
		/// SetLastError lets Marshal.GetLastWin32Error read the failure code after the call;
		/// cchName and cchReferencedDomainName go in as buffer capacities and come back as the
		/// written or required lengths.
		/// </summary>
		[DllImport("advapi32.dll", EntryPoint = "LookupAccountSid", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern bool LookupAccountSid(
			[In] string lpSystemName,
			[In, MarshalAs(UnmanagedType.LPArray)] byte[] Sid,
			StringBuilder lpName,
			ref uint cchName,
			StringBuilder ReferencedDomainName,
			ref uint cchReferencedDomainName,
			out SID_NAME_USE peUse);

		/// <summary>
		/// Values start at 1 and rise by one, matching the account kinds the native call writes
		/// into peUse.
		/// </summary>
		private enum SID_NAME_USE
		{
			SidTypeUser = 1,
			SidTypeGroup,
			SidTypeDomain,
			SidTypeAlias,
			SidTypeWellKnownGroup,
			SidTypeDeletedAccount,
			SidTypeInvalid,
			SidTypeUnknown,
			SidTypeComputer,
		}
		#endregion

		//========================================================================================
		#region Constructors
		internal ActiveDirectory(Database database)
		{
			// A closed database is rejected here because every member later reads its Server and
			// SessionId to open an engine session.
			if (database == null)
				throw new ArgumentRequiredException("database");
			if (database.IsOpen == false)
				throw new DatabaseIsNotOpenException();
			this.Database = database;
		}
		#endregion

		//========================================================================================
		#region Properties
		private Database Database { get; set; }

		/// <summary>
		/// Gets the active directory domains.
		/// </summary>
		/// <value>An array of <see cref="WindowsDomain"/> of active directory domains</value>
		public Core.WindowsDomain[] Domains
		{
			get
			{
				if (_domains != null)
					return _domains;

				List<Core.WindowsDomain> domains = new List<Core.WindowsDomain>();

				Data.Components.Wrapper.Database engine = null;
				try
				{
					// The wrapper shares the open database's server and session; the finally block
					// destroys it even when GetDomains or XML parsing throws.
					engine = new Data.Components.Wrapper.Database { Server = this.Database.Server, SessionIdentifier = this.Database.SessionId };
					XElement output = XElement.Parse(engine.GetDomains());
					// Each domain element gives its name plus default, group and user flags, which
					// count as set only when equal to 1; a missing flag reads as 0. IsLocalHost is
					// true when the name equals this machine's name, ignoring case, and FindDomain
					// uses it for loopback names.
					foreach (XElement element in output.Descendants("domain"))
					{
						domains.Add(new Core.WindowsDomain(element.GetAttributeValueString("name"))
						{
							IsDefault = element.GetAttributeValueInt("default", 0) == 1,
							IsGroupSearchable = element.GetAttributeValueInt("group", 0) == 1,
							IsUserSearchable = element.GetAttributeValueInt("user", 0) == 1,
							IsLocalHost = String.Compare(element.GetAttributeValueString("name"), Environment.MachineName, StringComparison.OrdinalIgnoreCase) == 0
						});
					}
				}
				finally { if (engine != null) engine.Destroy(); }
				// Only a fully parsed list is cached, and the same array instance is returned on
				// every later read.
				_domains = domains.ToArray();
				return _domains;
			}
		}
		#endregion

		//========================================================================================
		#region Methods
		private byte[] ConvertSIDText2Binary(string textSid)
		{
			// Builds the binary SID: byte 0 is the revision, byte 1 the sub-authority count, bytes
			// 2 to 7 the identifier authority in big-endian order, then 4 little-endian bytes per
			// sub-authority. Doubled dashes are collapsed first so they do not produce empty
			// parts.
			textSid = textSid.Replace("--", "-");

			byte[] binaryForm;
			int i;
			byte[] buffer;
			// This counts dashes, not sub-authorities: the parts after S are revision, authority,
			// then sub-authorities, so sub-authorities number this count minus 2. Example:
			// S-1-5-21-10-20-30-500 has 7 dashes, so 5 sub-authorities and an array of 12 + 4*4 =
			// 28 bytes.
			int MySubAuthorityCount = textSid.Length - textSid.Replace("-", "").Length;

			switch (MySubAuthorityCount)
			{
				// Two dashes (S-1-5) leave only the 8-byte header; three add one 4-byte
				// sub-authority; the default adds 4 bytes for each further one.
				case 2: binaryForm = new byte[8]; break;
				case 3: binaryForm = new byte[12]; break;
				default: binaryForm = new byte[12 + ((MySubAuthorityCount - 3) * 4)]; break;
			}

			// Revision
			buffer = BitConverter.GetBytes(Convert.ToInt32(textSid.Extract("-", 1)));
			// Part 1 is the revision and only its low byte is kept. Extract returns an empty
			// string for a missing part, and Convert then throws FormatException, so a SID with
			// too few parts fails here.
			binaryForm[0] = buffer[0];

			// SubAuthorityCount (extract from Sid Text)
			buffer = BitConverter.GetBytes(MySubAuthorityCount - 2);
			binaryForm[1] = buffer[0];

			// Identifier Authority (only considering last 6 bytes)
			buffer = BitConverter.GetBytes(Convert.ToInt64(textSid.Extract("-", 2)));
			// GetBytes gives little-endian bytes on Windows; reversing makes them big-endian, so
			// indexes 2 to 7 hold the low six bytes of the value. For authority 5 they are
			// 0,0,0,0,0,5.
			Array.Reverse(buffer);
			for (i = 2; i < 8; i++)
				binaryForm[i] = buffer[i];

			// Sub-Authorities
			for (i = 1; i <= MySubAuthorityCount - 2; i++)
			{
				// Sub-authority i is text part i+2 and is written at offset 4 + 4*i, so the first
				// starts at byte 8 right after the header; in the example the fifth fills bytes 24
				// to 27.
				buffer = BitConverter.GetBytes(Convert.ToUInt32(textSid.Extract("-", i + 2)));
				buffer.CopyTo(binaryForm, 4 + (i * 4));
			}

			return binaryForm;
		}

		/// <summary>
		/// Creates a new <see cref="WindowsGroup"/> based on a given SID (Security ID).
		/// </summary>
		/// <param name="sid">The SID.</param>
		/// <returns>An instance of <see cref="WindowsGroup"/>.</returns>
		internal Core.WindowsGroup CreateGroupFromSid(string sid)
		{
			// A blank SID gives null, not a group without a SID.
			if (String.IsNullOrWhiteSpace(sid))
				return null;

			Core.WindowsGroup group = new Core.WindowsGroup(sid);

			try
			{
				// Lookup for a valid name and domain for this SID
				StringBuilder name = new StringBuilder();
				// The builders start at their default capacity; when that is too small the native
				// call fails with ERROR_INSUFFICIENT_BUFFER and writes the needed sizes into the
				// two counts, which the second call below uses to grow the builders.
				uint cchName = (uint)name.Capacity;
				StringBuilder referencedDomainName = new StringBuilder();
				uint cchReferencedDomainName = (uint)referencedDomainName.Capacity;
				SID_NAME_USE sidUse;

				// Convert the SID to binary format
				byte[] sidBinary = ConvertSIDText2Binary(group.Sid);

				// Search for the account name and domain
				int err = NO_ERROR;
				// A null system name makes the lookup run on the local machine.
				if (LookupAccountSid(null, sidBinary, name, ref cchName, referencedDomainName, ref cchReferencedDomainName, out sidUse) == false)
				{
					err = Marshal.GetLastWin32Error();

					if (err == ERROR_INSUFFICIENT_BUFFER)
					{
						name.EnsureCapacity((int)cchName);
						referencedDomainName.EnsureCapacity((int)cchReferencedDomainName);
						if (LookupAccountSid(null, sidBinary, name, ref cchName, referencedDomainName, ref cchReferencedDomainName, out sidUse) == false)
							err = Marshal.GetLastWin32Error();
						else
							err = NO_ERROR;
					}
				}

				// Name and domain are copied only while err is still NO_ERROR; otherwise the group
				// carries just its SID, as it also does when conversion or interop throws and the
				// catch below swallows the exception.
				if (err == NO_ERROR)
				{
					group.AccountName = name.ToString();
					group.Domain = referencedDomainName.ToString();
				}
			}
			catch
			{
				// Swallow this exception... The caller will receive the group with the SID but with
				// empty account name and domain.
			}

			return group;
		}

		/// <summary>
		/// Finds a specified domain.
		/// </summary>
		/// <param name="name">The name of the domain.</param>
		/// <returns>An instance of <see cref="Core.WindowsDomain"/> if found, otherwise <c>null</c>.</returns>
		public Core.WindowsDomain FindDomain(string name)
		{
			// Lower-casing both sides makes the match case-insensitive, and a null name throws
			// here. Both loopback spellings resolve to the domain flagged IsLocalHost.
			name = name.ToLower();
			switch (name)
			{
				case "localhost":
				case "127.0.0.1":
					return Domains.FirstOrDefault(d => d.IsLocalHost);
			}

			// Otherwise the first domain whose name starts with the given text wins, so corp
			// matches CORP.LOCAL.
			return Domains.FirstOrDefault(d => d.Name.ToLower().IndexOf(name, StringComparison.Ordinal) == 0);
		}

		/// <summary>
		/// Finds active directory groups using a specified domain and search phrase.
		/// </summary>
		/// <exception cref="Nordalix.Database.Administration.Core.DomainDoesNotExistException">Thrown if the specified domain does not exist.</exception>
		/// <exception cref="Nordalix.Database.Administration.Core.DomainDoesNotSupportGroupSearchException">Thrown if the specified domain is not searchable.</exception>
		public Core.WindowsGroup[] FindGroups(string domain, string search)
		{
			List<Core.WindowsGroup> groups = new List<Core.WindowsGroup>();

			Data.Components.Wrapper.Database engine = null;
			try
			{
				// The domain is checked before any engine session opens, so these exceptions leave
				// engine null with nothing to destroy. The engine receives the caller's domain
				// text, not the matched domain's full name.
				Core.WindowsDomain foundDomain = this.FindDomain(domain);
				if (foundDomain == null)
					throw new DomainDoesNotExistException(domain);
				if (foundDomain.IsGroupSearchable == false)
					throw new DomainDoesNotSupportGroupSearchException(domain);

				engine = new Data.Components.Wrapper.Database { Server = this.Database.Server, SessionIdentifier = this.Database.SessionId };
				XDocument output = XDocument.Parse(engine.FindGroups(domain, search));
				foreach (XElement element in output.Descendants("group"))
				{
					// Each result takes the matched domain's full name, and its SID, account name
					// and display name come from the element's objectSid, sAMAccountName and
					// displayName attributes.
					groups.Add(new Core.WindowsGroup(element.GetAttributeValueString("objectSid"))
					{
						Domain = foundDomain.Name,
						AccountName = element.GetAttributeValueString("sAMAccountName"),
						DisplayName = element.GetAttributeValueString("displayName")
					});
				}
			}
			finally { if (engine != null) engine.Destroy(); }

			return groups.ToArray();
		}

		/// <summary>
		/// Finds active directory users using a specified domain and search phrase.
		/// </summary>
		/// <exception cref="Nordalix.Database.Administration.Core.DomainDoesNotExistException">Thrown if the specified domain does not exist.</exception>
		/// <exception cref="Nordalix.Database.Administration.Core.DomainDoesNotSupportUserSearchException">Thrown if the specified domain is not searchable.</exception>
		public Core.WindowsUser[] FindUsers(string domain, string search)
		{
			List<Core.WindowsUser> users = new List<Core.WindowsUser>();

			Data.Components.Wrapper.Database engine = null;
			try
			{
				Core.WindowsDomain foundDomain = this.FindDomain(domain);
				if (foundDomain == null)
					throw new DomainDoesNotExistException(domain);
				if (foundDomain.IsUserSearchable == false)
					throw new DomainDoesNotSupportUserSearchException(domain);

				engine = new Data.Components.Wrapper.Database { Server = this.Database.Server, SessionIdentifier = this.Database.SessionId };
				XDocument output = XDocument.Parse(engine.FindUsers(domain, search));
				foreach (XElement element in output.Descendants("user"))
				{
					// WindowsUser's constructor throws ArgumentRequiredException for a blank
					// objectSid, and its setters upper-case Domain and lower-case AccountName.
					users.Add(new Core.WindowsUser(element.GetAttributeValueString("objectSid"))
					{
						Domain = foundDomain.Name,
						AccountName = element.GetAttributeValueString("sAMAccountName"),
						DisplayName = element.GetAttributeValueString("displayName")
					});
				}
			}
			finally { if (engine != null) engine.Destroy(); }

			return users.ToArray();
		}

		/// <summary>
		/// Synchronizes the database users with their corresponding active directory accounts.
		/// </summary>
		/// <param name="commit">Reflects whether to commit the execution, eg. persist the changes in the database.</param>
		/// <returns>An array containing the changed users.</returns>
		public Core.WindowsUser[] SynchronizeWindowsUsers(bool commit)
		{
			Data.Components.Wrapper.Database engine = null;
			List<Core.WindowsUser> users = new List<Core.WindowsUser>();
			try
			{
				engine = new Data.Components.Wrapper.Database { Server = this.Database.Server, SessionIdentifier = this.Database.SessionId };

				// A null or empty result skips parsing and yields an empty array.
				string result = engine.SynchronizeADUsers(commit);
				if (!String.IsNullOrEmpty(result))
				{
					XElement output = XElement.Parse(result);
					foreach (XElement user in output.Elements("user"))
					{
						// WindowsUser splits windowsAccount into domain and name and throws
						// InvalidArgumentException unless the text holds exactly one backslash.
						users.Add(new Core.WindowsUser(user.GetAttributeValueString("objectSid"))
						{
							Account = user.GetAttributeValueString("windowsAccount"),
							DisplayName = user.GetAttributeValueString("displayName")
						});
					}
				}

				// After a committed run, pending batch changes are saved; when the batch is empty,
				// Refresh(false) runs instead.
				if (commit)
				{
					if (this.Database.Batch.IsEmpty == false)
						this.Database.Save();
					else
						this.Database.Refresh(false);
				}
			}
			finally { if (engine != null) engine.Destroy(); }
			return users.ToArray();
		}
		#endregion
	}

	internal static class StringExtensions
	{
		/// <summary>
		/// Splits on the whole delimiter string and keeps empty parts, then returns the part at
		/// index, or an empty string when index is out of range; for S-1-5, index 1 gives 1 and
		/// index 3 gives an empty string.
		/// </summary>
		public static string Extract(this string str, string delimiter, int index)
		{
			string[] items = str.Split(new string[] { delimiter }, StringSplitOptions.None);
			string item = String.Empty;

			if (index >= 0 && index < items.Length)
				item = items[index];

			return item;
		}
	}
	#endregion
}
