/*
 * Represents an attribute whose value is a user. The user is stored first as a numeric id and
 * turned into a User object on the first read, through the database's user collection. Writes must
 * name an existing user, and they mark the attribute dirty only when the user actually changes.
 * ToSimple exposes the value as a simple user and ToString as its id.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Nordalix.Database.Administration.Core.Utils;
using Nordalix.Database.Administration.Core;
using Nordalix.Database.Administration.Core.Templates;
using Nordalix.Database.Administration.Core.Meta;
using Nordalix.Database.Administration.Simple;

namespace Nordalix.Database.Administration.Full
{
    /// <summary>
    /// Contains information about user attribute.
    /// </summary>
    public class AttributeUser :
        Attribute
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AttributeUser"/> class.
        /// </summary>
        /// <param name="owner">
        /// The <see cref="AttributedItem"/> that the attribute belongs to.
        /// </param>
        /// <param name="metadata">
        /// The metadata that are defined in Lime for the attribute.
        /// </param>
        /// <param name="value">
        /// The attribute (.a-file) node containing the data stored for the attribute and a value
        /// representing data in the database.
        /// </param>
        internal AttributeUser(AttributedItem owner,
            AttributeMetadata metadata, XAttribute value)
            : base(owner, metadata)
        {
            this.Metadata = metadata;

            int userId = 0;
            // A present value that does not parse as an int leaves _value unset, with no fallback
            // to the default. The metadata default is used only when no value node exists. For
            // example, "42" stores 42 and "abc" stores nothing.
            if (value != null && value.Value != null)
            {
                if (int.TryParse(value.Value.ToString(), out userId))
                {
                    this._value = userId;
                }
            }
            else if (this.Metadata.DefaultValue != null &&
                 int.TryParse(this.Metadata.DefaultValueToString(), out userId))
            {
                this._value = userId;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the value of the attribute.
        /// </summary>
        public override object Value
        {
            get
            {
                // Resolution happens once and is cached. A stored id is replaced by the User that
                // Users.Lookup returns, or by null when no user has that id, so later reads skip
                // the lookup.
                if (this._value != null && !(this._value is User))
                {
                    int id = 0;
                    if (int.TryParse(this._value.ToString(), out id))
                    {
                        this._value = this.Database.Users.Lookup(id);
                    }
                    else
                    {
                        this._value = this.Database.Users.Lookup(this._value);
                    }
                }

                return this._value as User;
            }

            set
            {
                this.ValidateBeforeChange(value);

                User currentValue = this.Value as User;
                User newValue = null;
                if (value != null)
                {
                    // Any non-null value is resolved through Users.Lookup and must yield a user;
                    // otherwise ArgumentException is thrown before anything changes.
                    newValue = this.Database.Users.Lookup(value);

                    if (newValue == null)
                    {
                        throw new ArgumentException(
                            "value must be an existing user.");
                    }
                }

                // Null to null, or the same user again, leaves _value and IsDirty untouched. Null
                // to a user, a user to null, or one user to another stores the new user and sets
                // IsDirty.
                if ((currentValue != null || newValue != null) &&
                    (currentValue == null || !currentValue.Equals(newValue)))
                {
                    this._value = newValue;

                    this.IsDirty = true;
                }
            }
        }


        #endregion

        #region Methods

        internal override Nordalix.Database.Administration.Core.Attribute ToSimple()
        {
            Nordalix.Database.Administration.Simple.User simpleUser = null;
            User value = this.Value as User;
            if (value != null)
            {
                simpleUser = value.ToSimple() as Nordalix.Database.Administration.Simple.User;

                if (this.AttributedItem.State == ItemState.New)
                {
                    // avoid new linked items to be considered modified
                    simpleUser.State = ItemState.New;
                }
            }

            return new Nordalix.Database.Administration.Simple.AttributeUser(
                Metadata, simpleUser);
        }

        public override string ToString()
        {
            User user = this.Value as User;
            if (user != null)
            {
                // Returns the user's id as text. With no user it returns the metadata default
                // string, and otherwise an empty string.
                return user.Id.ToString();
            }
            else if (this.Metadata.DefaultValue != null)
            {
                return this.Metadata.DefaultValueToString();
            }

            return string.Empty;
        }
        #endregion
    }
}
