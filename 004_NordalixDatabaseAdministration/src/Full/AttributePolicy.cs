using System;
using System.Xml.Linq;
using Nordalix.Database.Administration.Core;
using Nordalix.Database.Administration.Simple;

namespace Nordalix.Database.Administration.Full
{
	/// <summary>
	/// Represents an attribute policy.
	/// </summary>
	public class AttributePolicy : Attribute
	{
		/// <summary>
		/// Initializes a new instance of AttributePolicy class.
		/// </summary>
		internal AttributePolicy(AttributedItem owner,
			AttributeMetadata metadata, XAttribute value)
			: base(owner, metadata)
		{
			this.Metadata = metadata;


			int id;

			if (value != null && value.Value != null)
			{
				if (int.TryParse(value.Value.ToString(), out id))
				{
					this._value = id;
				}
			}
			else if (this.Metadata.DefaultValue != null)
			{
				if (int.TryParse(this.Metadata.DefaultValueToString(), out id))
				{
					this._value = id;
				}
			}
		}

        /// <summary>
        /// Gets or sets the value of the attribute.
        /// </summary>
        public override object Value
        {
            get
            {
                if (_value != null && !(_value is Policy))
                {
                    int id = 0;
                    if (int.TryParse(_value.ToString(), out id))
                    {
                        _value = this.Database.Policies.Lookup(id);
                    }
                    else
                    {
                        _value = this.Database.Policies.Lookup(_value);
                    }
                }

                return this._value as Policy;
            }

            set
            {
                ValidateBeforeChange(value);

                var policy = this.Value as Policy;

                Policy setPolicy = null;
                if (value != null)
                {
                    setPolicy = this.Database.Policies.Lookup(value);
                    if (setPolicy == null)
                    {
                        throw new ArgumentException("value must be an existing policy.");
                    }
                }

                if (!(policy == null && setPolicy == null))
                {
                    if (policy == null || !policy.Equals(setPolicy))
                    {
                        this._value = setPolicy;
                        this.IsDirty = true;
                    }
                }
            }
        }

        /// <summary>
        /// Returns a Simple attribute object for this attribute.
        /// </summary>
        /// <returns>Simple attribute object containing the current value of 
        /// the current attribute.</returns>
        internal override Core.Attribute ToSimple()
        {
            Simple.Policy value = null;
            Policy policy = Value as Policy;
            if (policy != null)
            {
                value = policy.ToSimple() as Simple.Policy;

                // Needed to avoid duplicate names when new policies
                // are added and some old policies are removed or modified.
                if (this.AttributedItem.State == ItemState.New)
                {
                    value.State = Nordalix.Database.Administration.Core.ItemState.New;
                }
            }

            return new Simple.AttributePolicy(Metadata, value);
        }

        /// <summary>
        /// Gets the attribute value as a string.
        /// </summary>
        /// <returns>The policy id, or the default value.</returns>
        public override string ToString()
        {
            var policy = Value as Policy;
            if (policy != null)
            {
                return policy.Id.ToString();
            }
            
            return Metadata.DefaultValue != null ? Metadata.DefaultValueToString() : string.Empty;
        }
	}
}
