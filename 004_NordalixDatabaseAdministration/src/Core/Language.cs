/*
 * Holds one interface language as a code, a display name and active and default flags, is
 * serialized through its raw flag fields and is rendered as a "language" XML element. A default
 * language always reads as active, because IsActive combines both fields, so clearing the active
 * flag has no visible effect while the default flag is set. Two paths change the flags. SetStatus
 * writes the fields directly and records real changes in IsDirty. The IsDefault setter raises
 * PropertyChanged but leaves IsDirty alone. Equality and hashing go by Code.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace Nordalix.Database.Administration.Core
{
    [DataContract(IsReference = true)]
    public class Language : INotifyPropertyChanged
    {
        /// <summary>
        /// Read by both IsActive and IsDefault, and serialized as it stands, independently of
        /// _isActive.
        /// </summary>
        [DataMember]
        internal bool _isDefault;

        /// <summary>
        /// Let us know if the language is active (value) or not (value).
        /// </summary>
        [DataMember]
        internal bool _isActive = true;

        /// <summary>
        /// The code also serves as the name, so ("de", true, false) gives Code "de" and Name "de".
        /// </summary>
        internal Language(string code, bool isActive, bool isDefault)
            : this(code, code, isActive, isDefault)
        {
        }

        internal Language(string code, string name, bool isActive, bool isDefault)
        {
            Code = code;
            Name = name;
            IsActive = isActive;
            IsDefault = isDefault;
        }

        /// <summary>
        /// Reads IsActive through its getter, so a copy of a default language whose _isActive is
        /// false gets _isActive true. IsDirty is not copied and starts false.
        /// </summary>
        internal Language(Language language)
        {
            Code = language.Code;
            Name = language.Name;
            IsActive = language.IsActive;
            IsDefault = language.IsDefault;
        }

        [DataMember]
        public string Code { get; internal set; }

        /// <summary>
        /// Gets or sets whether the language is active (value) or not (value).
        /// </summary>
        public bool IsActive
        {
            get
            {
                // A default language counts as active whatever _isActive holds.
                return _isActive || _isDefault;
            }

            set
            {
                // Unlike IsDefault, this setter raises no PropertyChanged event and does not set
                // IsDirty.
                _isActive = value;
            }
        }

        /// <summary>
        /// Gets or sets markup if the language is default.
        /// </summary>
        public bool IsDefault
        {
            get
            {
                return _isDefault;
            }

            internal set
            {
                _isDefault = value;

                // Raised on every set, even when the value does not change.
                this.NotifyPropertyChanged("IsDefault");
            }
        }

        /// <summary>
        /// Set to true by SetStatus and never cleared in this class.
        /// </summary>
        internal bool IsDirty { get; set; }

        [DataMember]
        public string Name { get; internal set; }

        public XElement Xml
        {
            get
            {
                // For Code "en", active, not default, this gives <language languagecode="en"
                // active="1" default="0" />. A default language always writes active="1".
                return new XElement(
                    "language",
                    new XAttribute("languagecode", this.Code),
                    new XAttribute("active", (this.IsActive ? "1" : "0")),
                    new XAttribute("default", (this.IsDefault ? "1" : "0")));
            }
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // Another Language is matched by code ignoring case. Any other object is matched
            // against its ToString text, so a language with Code "en" equals the string "EN".
            if (obj is Language)
            {
                return string.Compare(this.Code, (obj as Language).Code, StringComparison.InvariantCultureIgnoreCase) == 0;
            }
            else
            {
                return string.Compare(this.Code, obj.ToString(), StringComparison.CurrentCultureIgnoreCase) == 0;
            }
        }

        public override int GetHashCode()
        {
            // The hash comes from Code, so a null Code throws here.
            return StringComparer.InvariantCultureIgnoreCase.GetHashCode(this.Code);
        }

        /// <summary>
        /// Writes the fields directly, so no PropertyChanged event is raised, and sets IsDirty only
        /// when a field actually changes. When isDefault is true the isActive argument is ignored
        /// and the language is forced active. For example, an inactive non-default language given
        /// SetStatus(false, true) ends up default and active, and is marked dirty.
        /// </summary>
        internal void SetStatus(bool isActive, bool isDefault)
        {
            if (isDefault)
            {
                if (!_isDefault)
                {
                    _isDefault = true;
                    IsDirty = true;
                }

                if (!_isActive)
                {
                    _isActive = true;
                    IsDirty = true;
                }
            }
            else
            {
                if (_isDefault)
                {
                    _isDefault = false;
                    IsDirty = true;
                }

                if (_isActive != isActive)
                {
                    _isActive = isActive;
                    IsDirty = true;
                }
            }
        }

        #region Implementation of INotifyPropertyChanged.

        /// <summary>
        /// Property change event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies about property changes.
        /// </summary>
        private void NotifyPropertyChanged(string info)
        {
            // The event stays null until a handler subscribes, so it is checked before it is
            // raised.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion
    }
}
