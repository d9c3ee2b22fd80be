using System;
using System.Xml.Linq;
using Nordalix.Database.Administration.Core;
using System.Runtime.Serialization;
using Nordalix.Database.Administration.Core.Utils;

namespace Nordalix.Database.Administration.Simple
{
    [DataContract(IsReference = true)]
    public class SynchronizationQuery
    {
        [DataMember]
        internal SynchronizationQueryConditionCollection _conditions = new SynchronizationQueryConditionCollection();

        /// <summary>
        /// Initializes a new instance of the <see cref="SynchronizationQuery"/> class.
        /// </summary>
        /// <param name="table">The table.</param>
        public SynchronizationQuery(SynchronizationTable table)
        {
            if (table == null)
            {
                throw new ArgumentException("table must be specified.");
            }

            this.Table = table;
        }

        /// <summary>
        /// Gets the conditions.
        /// </summary>
        /// <value>The conditions.</value>
        public SynchronizationQueryConditionCollection Conditions
        {
            get
            {
                return _conditions;
            }
        }

        /// <summary>
        /// Gets the count.
        /// </summary>
        /// <value>The count.</value>
        public int Count
        {
            get
            {
                if (_conditions == null)
                {
                    return 0;
                }

                return _conditions.Count;
            }
        }


        [DataMember]
        internal XElement Element { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is active.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is active; otherwise, <c>false</c>.
        /// </value>
        public bool IsActive
        {
            get { return this.Table.IsActive; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is dirty.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is dirty; otherwise, <c>false</c>.
        /// </value>
        public bool IsDirty
        {
            get
            {
                return _conditions != null && _conditions.IsDirty;
            }
            set
            {
                if (_conditions != null)
                {
                    _conditions.IsDirty = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the table.
        /// </summary>
        /// <value>The table.</value>
        [DataMember]
        public SynchronizationTable Table { get; internal set; }

        /// <summary>
        /// Gets an element representing the synchronization query.
        /// </summary>
        /// <value>The XML.</value>
        public XElement Xml
        {
            get
            {
                if (this.Table.IsActive)
                {
                    var element = new XElement("query",
                        new XAttribute("type", "synchronization"),
                        new XAttribute("outputformat", "raw"),
                        new XAttribute("depth", "1"),
                        new XElement("tables", new XElement("table", this.Table.Name)),
                        new XElement("fields", new XElement("field", "*")));

                    if (_conditions != null && _conditions.Count > 0)
                    {
                        var conditionsElement = new XElement("conditions");
                        foreach (SynchronizationQueryCondition condition in _conditions)
                        {
                            conditionsElement.Add(condition.Xml);
                        }

                        element.Add(conditionsElement);
                    }

                    return element;
                }

                return null;
            }
        }

        /// <summary>
        /// Refreshes this synchronization query with the new system element.
        /// </summary>
        /// <param name="element">The system element.</param>
        internal void Refresh(XElement element)
        {
            this.Element = element;

            _conditions = null;
        }
    }
}
