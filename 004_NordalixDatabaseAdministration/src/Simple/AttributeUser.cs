/*
 * Holds an attribute whose value is either a User or null.
 */
using System;
using System.Runtime.Serialization;
using Nordalix.Database.Administration.Core;

namespace Nordalix.Database.Administration.Simple
{
    [DataContract(IsReference = true)]
    public class AttributeUser : Core.Attribute
    {
        internal AttributeUser(AttributeMetadata metadata, User user)
            : base(metadata)
        {
            this._value = user;
        }

        public override object Value
        {
            get { return this._value; }
            set
            {
                // Values other than a User or null throw. Assigning a user equal to the current
                // one leaves IsDirty unchanged.
                if (value != null && !(value is User))
                {
                    throw new ArgumentException("value must be of type 'Nordalix.Database.Administration.Simple.User'.");
                }

                if (this._value == null || !this._value.Equals(value))
                {
                    this._value = value as User;
                    IsDirty = true;
                }
            }
        }

        public override string ToString()
        {
            // With no user, the metadata's default value is printed; otherwise the user's id is
            // printed as text.
            if (this._value == null)
            {
                return Metadata.DefaultValue.ToString();
            }
            return (this._value as User).Id.ToString();
        }
    }
}
