using System;
using System.Runtime.Serialization;

namespace Nordalix.Database.Administration.Core
{
    /// <summary>
    /// A base class for items identified by an Id.
    /// </summary>
    [DataContract(IsReference = true)]
    [KnownType(typeof(Simple.User))]
    [KnownType(typeof(Simple.Group))]
    [KnownType(typeof(Simple.Table))]
    [KnownType(typeof(Simple.Field))]
    [KnownType(typeof(Simple.Policy))]
    public abstract class SimpleItem
    {
        [DataMember]
        internal ItemState _state;

        /// <summary>
        /// Initializes a new instance of the SimpleItem class.
        /// </summary>
        protected SimpleItem() { }

        /// <summary>
        /// Gets the id of the item.
        /// </summary>
        [DataMember]
        public virtual int Id { get; internal set; }

        /// <summary>
        /// Gets the owner of the item.
        /// </summary>
        public virtual string Owner
        {
            get { return GetType().Name.ToLower(); }
        }

        /// <summary>
        /// Gets the state of the item.
        /// </summary>
        public virtual ItemState State
        {
            get { return _state; }
            internal set
            {
                if (_state == value) { return; }
                switch (_state)
                {
                    case ItemState.Undefined:
                        _state = value;
                        break;
                    case ItemState.New:
                        if (value == ItemState.Undefined || value == ItemState.Deleted) { _state = value; }
                        break;
                    case ItemState.Modified:
                        if (value != ItemState.New) { _state = value; }
                        break;
                    case ItemState.Deleted:
                        if ((value == ItemState.New && Id < 0) || value == ItemState.Undefined) { _state = value; }
                        break;
                }
            }
        }

        public override bool Equals(object obj)
        {
            if (object.ReferenceEquals(obj, null)) { return false; }
            if (object.ReferenceEquals(this, obj)) { return true; }
            return obj is SimpleItem && GetHashCode() == obj.GetHashCode();
        }

        public override int GetHashCode()
        {
            return 7 * Owner.GetHashCode() + 13 * Id.GetHashCode();
        }
    }
}
