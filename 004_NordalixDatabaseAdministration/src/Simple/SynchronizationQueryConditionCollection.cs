/*
 * Keeps an ordered list of synchronization query conditions, loads it from a "conditions" XML
 * element and writes it back. Dirtiness combines the collection's own flag with each condition's
 * flag: the getter reports true if either is set, and setting it to false also clears every
 * condition's flag. The mutators set the flag only when they actually change the list. The XML
 * constructor loads first and then clears the flag, so a freshly loaded collection reads as clean.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Nordalix.Database.Administration.Simple
{
    using System.Runtime.Serialization;
    using Nordalix.Database.Administration.Core;

    [DataContract(IsReference = true)]
    public class SynchronizationQueryConditionCollection
    {
        /// <summary>
        /// Records changes to membership only. Edits to a single condition are tracked on that
        /// condition.
        /// </summary>
        [DataMember]
        internal bool _isDirty;

        [DataMember]
        internal List<SynchronizationQueryCondition> _conditions = 
            new List<SynchronizationQueryCondition>();

        /// <summary>
        /// Constructor.
        /// </summary>
        public SynchronizationQueryConditionCollection()
        {
            this.IsDirty = false;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sourceElement">A condition element used to load
        /// conditions.</param>
        public SynchronizationQueryConditionCollection(XElement sourceElement)
        {
            this.LoadConditions(sourceElement, false);
            // Must come after LoadConditions, which sets the flag once for each condition it adds.
            this.IsDirty = false;
        }

        /// Get's an item from the collection.
        public SynchronizationQueryCondition this[int index]
        {
            get
            {
                // The explicit check makes callers get IndexOutOfRangeException rather than the
                // exception ElementAt would throw.
                if (index < 0 || index >= _conditions.Count)
                {
                    throw new IndexOutOfRangeException();
                }

                return _conditions.ElementAt(index);
            }
        }

        /// Get's the number of items in the collection.
        public int Count
        {
            get { return _conditions.Count; }
        }

        /// Gets a value for the DIRTY flag for this collection.
        public bool IsDirty
        {
            get
            {
                // For example, with the own flag false and one dirty condition, the collection
                // reports dirty.
                if (!_isDirty)
                {
                    return _conditions.Any(c => c.IsDirty);
                }

                return _isDirty;
            }

            internal set
            {
                this._isDirty = value;

                if (!this._isDirty)
                {
                    // Clearing cascades to every condition, so after a save both levels read
                    // clean.
                    this._conditions.ToList().ForEach(c => { c.IsDirty = false; });
                }
            }
        }

        public XElement Xml
        {
            get
            {
                // An empty collection yields null, not an empty element, so callers must handle
                // null.
                if (this._conditions.Count > 0)
                {
                    XElement root = new XElement("conditions");

                    foreach (SynchronizationQueryCondition con in this._conditions)
                    {
                        root.Add(con.Xml);
                    }

                    return root;
                }

                return null;
            }
        }

        /// Adds a condition to the collection.
        ///
        /// <param name="condition">A condition to add.</param>
        public void Add(SynchronizationQueryCondition condition)
        {
            // A condition already present by Equals is skipped and does not mark the collection
            // dirty.
            if (!this._conditions.Contains(condition))
            {
                this._conditions.Add(condition);
                this.IsDirty = true;
            }
        }

        public void Clear()
        {
            // Clearing an empty collection leaves the dirty flag untouched.
            if (this._conditions.Count > 0)
            {
                this._conditions.Clear();
                this.IsDirty = true;
            }
        }

        /// Deletes a condition from the collection.
        ///
        /// <param name="condition">The condition to delete.</param>
        public void Delete(SynchronizationQueryCondition condition)
        {
            if (this._conditions.Contains(condition))
            {
                this._conditions.Remove(condition);
                this.IsDirty = true;
            }
        }

        /// Get's an enumerator for the conditions.
        ///
        /// <returns>An enumerator for the conditions.</returns>
        public List<SynchronizationQueryCondition>.Enumerator GetEnumerator()
        {
            return this._conditions.GetEnumerator();
        }

        /// Loads conditions from an XElement.
        ///
        /// <param name="sourceElement">The element to load from.</param>
        /// <param name="removeExisting">Indicates if existing conditions
        /// should be removed before loading new ones.</param>
        public void LoadConditions(XElement sourceElement, bool removeExisting)
        {
            // The clear runs before the null check, so LoadConditions(null, true) still empties
            // the collection.
            if (removeExisting)
            {
                this.Clear();
            }

            if (sourceElement == null)
            {
                return;
            }

            // The comparison is case-sensitive and uses the full XName, so "Conditions", or a
            // "conditions" element in a namespace, is rejected.
            if (string.Compare(sourceElement.Name.ToString(), "conditions", StringComparison.CurrentCulture) != 0)
            {
                throw new Core.InvalidArgumentException(
                    "The 'sourceElement' parameter must be a 'conditions' element.");
            }

            // Only direct "condition" children are read. There is no duplicate check here, unlike
            // Add, so loading twice without removeExisting appends a second copy of each
            // condition.
            foreach (XElement el in sourceElement.Elements("condition"))
            {
                this._conditions.Add(new SynchronizationQueryCondition(el));
                this.IsDirty = true;
            }
        }
    }
}
