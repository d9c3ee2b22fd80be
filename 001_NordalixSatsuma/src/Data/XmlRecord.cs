/*
 * DataRecord whose fields are the attributes of one XmlNode; reads, writes and removals act only
 * when the node is an XmlElement and otherwise return empty or report no change.
 */
using System.Xml;
using Nordalix.Satsuma.Client;
using Nordalix.Satsuma.Utility.Core;

namespace Nordalix.Satsuma.Data
{
    public abstract class XmlRecord : DataRecord
    {
        #region Fields 

        private XmlNode _node;

        #endregion

        #region Constructors

        public XmlRecord(TableType type, XmlNode node)
        {
            _type = type;
            _node = node;
        }

        #endregion Constructors

        #region Properties

        public XmlNode Node
        {
            get
            {
                return _node;
            }
            set
            {
                _node = value;
            }
        }

        #endregion Properties

        #region Public Methods

        public override object GetValue(string field)
        {
            XmlElement element = _node as XmlElement;

            // A non-element node reads as empty for every field, and a missing attribute also
            // reads as empty, so mapped values cannot tell absent from blank.
            if (element == null) 
                return string.Empty;
            
            return element.GetAttribute(field);
        }

        protected override void RemoveValue(string field, out bool valueRemoved)
        {
            valueRemoved = false;

            XmlElement element = _node as XmlElement;

            // Only an existing attribute is removed and reported as a change.
            if (element != null && element.Attributes.GetNamedItem(field) != null)
            {
                element.RemoveAttribute(field);
                valueRemoved = true;
            }
        }

        protected override void SetValue(string field, object value, out bool valueModified)
        {
            valueModified = false;          
            XmlElement element = _node as XmlElement;

            if (element != null)
            {
                // Null is stored as an empty string, and only a case-sensitive difference writes
                // and reports a change; e.g. setting "" on a missing attribute changes nothing and
                // creates no attribute.
                string stringValue = (value != null) ? value.ToString() : string.Empty;

                if (string.Compare(element.GetAttribute(field), stringValue) != 0)
                {
                    element.SetAttribute(field, stringValue);
                    valueModified = true;
                }
            }
        }

        #endregion Public Methods
    }
}
