/*
 * Abstract XML-backed record that adds to XmlRecord abstract members for its own and its parent's
 * CRM id, plus completeness and subscription flags for subclasses to supply.
 */
using System.Xml;

namespace Nordalix.Satsuma.Data
{
    public abstract class BipXmlRecord : XmlRecord
    {
        #region Constructors

        public BipXmlRecord(TableType type, XmlNode node)
            : base(type, node)
        { }

        #endregion Constructors

        #region Properties

        public abstract string CrmId { get; }

        public abstract bool IsDataComplete { get; }

        public abstract bool IsSubscribed { get; }

        public abstract string ParentCrmId { get; }

        #endregion Properties
    }
}
