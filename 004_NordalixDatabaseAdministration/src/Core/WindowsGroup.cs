using System;
using System.Runtime.Serialization;

namespace Nordalix.Database.Administration.Core
{
    /// <summary>
    /// The representation of a Windows group.
    /// </summary>
    [DataContract(IsReference = true)]
    public class WindowsGroup
    {
        [DataMember]
        internal string _accountName = string.Empty;

        [DataMember]
        internal string _domain = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="WindowsGroup"/> class.
        /// </summary>
        /// <exception cref="ArgumentRequiredException">
        /// Thrown if <paramref name="sid"/> is <code>null</code> or empty.
        /// </exception>
        internal WindowsGroup(string sid)
        {
            if (string.IsNullOrWhiteSpace(sid))
            {
                throw new ArgumentRequiredException("sid");
            }

            Sid = sid;
        }

        /// <summary>
        /// Gets the account in <code>DOMAIN</code>\<code>account name</code>
        /// format. If this <see cref="WindowsGroup"/> is a local group, the
        /// account property is just the account name.
        /// </summary>
        /// <remarks>
        /// This property's setter is provided for serialization purposes only,
        /// and should not be accessed from outside the Nordalix.Database.Administration dll.
        /// </remarks>
        [DataMember]
        public string Account
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(Domain) &&
                    !string.IsNullOrWhiteSpace(AccountName))
                {
                    return string.Format("{0}\\{1}", Domain, AccountName);
                }
                return AccountName;
            }
            internal set
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    var accountParts = value.Split(new[] {'\\'});
                    var isLocalGroup = false;
                    if (accountParts == null || accountParts.Length != 2)
                    {
                        isLocalGroup = true;
                    }

                    Domain = isLocalGroup ? "" : accountParts[0];
                    AccountName = isLocalGroup ? value : accountParts[1];
                }
                else
                {
                    Domain = string.Empty;
                    AccountName = string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets the account name.
        /// </summary>
        /// <remarks>
        /// This property's setter is provided for serialization purposes only,
        /// and should not be accessed from outside the Nordalix.Database.Administration dll.
        /// </remarks>
        public string AccountName
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_accountName))
                {
                    return Sid;
                }
                return _accountName;
            }
            internal set { _accountName = value.ToLower(); }
        }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        [DataMember]
        public string DisplayName { get; internal set; }

        /// <summary>
        /// Gets the domain.
        /// </summary>
        /// <remarks>
        /// This property's setter is provided for serialization purposes only,
        /// and should not be accessed from outside the Nordalix.Database.Administration dll.
        /// </remarks>
        public string Domain
        {
            get { return _domain; }
            internal set { _domain = value.ToUpper(); }
        }

        /// <summary>
        /// Gets the SID.
        /// </summary>
        [DataMember]
        public string Sid { get; internal set; }

        public override bool Equals(object obj)
        {
            // If parameter is null return false.
            if (ReferenceEquals(obj, null))
            {
                return false;
            }

            if (ReferenceEquals(obj, this))
            {
                return true;
            }

            var other = obj as WindowsGroup;
            return other != null ? string.Equals(Sid, other.Sid) : Sid.Equals(obj);
        }

        public override int GetHashCode()
        {
            return Sid.GetHashCode();
        }
    }
}
