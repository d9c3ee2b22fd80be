/*
 * Abstract XML-backed record whose subclasses must expose a readable and writable BipId alongside
 * the field access inherited from XmlRecord.
 */
using System.Xml;

namespace Nordalix.Satsuma.Data
{
    public abstract class CrmXmlRecord : XmlRecord
    {
        #region Constructors

        public CrmXmlRecord(TableType type, XmlNode node)
            : base(type, node)
        { }

        #endregion Constructors

        #region Properties

        public abstract string BipId
        {
            get;
            set;
        }

        #endregion Properties
    }
}
