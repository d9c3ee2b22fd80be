using System.Runtime.Serialization;
using Nordalix.Database.Administration.Core;

namespace Nordalix.Database.Administration.Simple
{
    /// <summary>
    /// Abstract base class for items in a synchronization filter.
    /// </summary>
    [DataContract(IsReference = true)]
    public abstract class Item
    {
        [DataMember]
        internal ItemState _state;

        /// <summary>
        /// Initializes a new instance of the <see cref="Item"/> class.
        /// </summary>
        protected Item()
        {
            
        }

        /// <summary>
        /// Gets this item's unique numeric identifier.
        /// </summary>
        [DataMember]
        public virtual int Id { get; internal set; }

        /// <summary>
        /// Gets this item's state.
        /// </summary>
        public virtual ItemState State
        {
            get { return _state; }
            internal set
            {
                if (_state != value)
                {
                    if (_state == ItemState.New && value == ItemState.Undefined)
                    {
                        _state = value;
                        return;
                    }
                    if (value == ItemState.Deleted)
                    {
                        _state = value;
                        return;
                    }
                    if (_state != ItemState.New)
                    {
                        _state = value;
                    }
                }
            }
        }
    }
}
