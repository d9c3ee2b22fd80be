/*
 * Describes a Windows account identified by its SID, storing the domain in upper case and the
 * account name in lower case. Account joins them as domain\name and splits such text back into the
 * two parts. Equality depends only on the SID string, and hashing on the SID string's hash.
 */
using System;
using System.Runtime.Serialization;

namespace Nordalix.Database.Administration.Core
{
	#region Windows User
	/// <summary>
	/// Represents a Windows user.
	/// </summary>
	/// <remarks>For an instance of this class to be valid a valid sid must be specified.</remarks>
	[DataContract(IsReference = true)]
	public class WindowsUser
	{
		/// <summary>
		/// Both start as empty strings rather than null, so Account can format them before they are
		/// set.
		/// </summary>
		[DataMember]
		internal string _accountName = string.Empty;
		[DataMember]
		internal string _domain = string.Empty;

		//========================================================================================
		#region Constructors
		internal WindowsUser(string sid)
		{
			if (String.IsNullOrWhiteSpace(sid))
				throw new ArgumentRequiredException("sid");

			this.Sid = sid;
		}
		#endregion

		//========================================================================================
		#region Properties
		/// <summary>
		/// Gets or sets the account name.
		/// </summary>
		/// <value>The account name together with the domain is separated with '\'</value>
		[DataMember]
		public string Account
		{
			// Example: Domain CORP and AccountName svc01 give CORP\svc01.
			get { return string.Format("{0}\\{1}", this.Domain, this.AccountName); }
			internal set
			{
				if (string.IsNullOrWhiteSpace(value) == false)
				{
					// Exactly one backslash is required: corp\svc01 sets Domain CORP and
					// AccountName svc01, while a\b\c or text without a backslash throws. A blank
					// value clears both parts.
					var pieces = value.Split('\\');
					if ((pieces == null) || (pieces.Length != 2))
						throw new InvalidArgumentException("Account must be specified in the format of {domain name}\\{user account name}.");

					this.Domain = pieces[0];
					this.AccountName = pieces[1];
				}
				else
				{
					this.Domain = string.Empty;
					this.AccountName = string.Empty;
				}
			}
		}

		/// <summary>
		/// Gets or sets the user account name.
		/// </summary>
		public string AccountName
		{
			get { return this._accountName; }
			// The name is lower-cased on set, and a null value throws NullReferenceException.
			internal set { this._accountName = value.ToLower(); }
		}
		#endregion

		/// <summary>
		/// Gets or sets the name of the domain.
		/// </summary>
		public string Domain
		{
			get { return this._domain; }
			// The domain is upper-cased on set, so corp and CORP are stored alike.
			internal set { this._domain = value.ToUpper(); }
		}

		/// <summary>
		/// Gets or sets the display name.
		/// </summary>
		[DataMember]
		public string DisplayName { get; internal set; }

		/// <summary>
		/// Gets ot sets the SID.
		/// </summary>
		[DataMember]
		public string Sid { get; internal set; }

		//========================================================================================
		#region Methods
		/// <summary>
		/// Compares the SID of this instance to the SID of a specified object.
		/// </summary>
		/// <param name="obj">An object.</param>
		/// <returns><c>true</c> if the object is this instance, a user with the same SID or the SID's text, otherwise <c>false</c>.</returns>
		public override bool Equals(object obj)
		{
			if (Object.ReferenceEquals(obj, null))
				return false;
			if (Object.ReferenceEquals(obj, this))
				return true;
			// Another user counts as equal when its SID matches this instance's SID, and so does a string with the SID's text.
			var other = obj as WindowsUser;
			return (other != null) ? string.Equals(this.Sid, other.Sid) : this.Sid.Equals(obj);
		}

		/// <summary>
		/// Returns the hash code for this instance.
		/// </summary>
		public override int GetHashCode()
		{
			return this.Sid.GetHashCode();
		}
		#endregion
	}
	#endregion
}
