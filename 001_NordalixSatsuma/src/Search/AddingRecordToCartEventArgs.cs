/*
 * Event data raised while a record is being added to the cart: the cart item, which is required,
 * and an optional set of CRM records. The constructor is internal, so only this assembly creates
 * it.
 */
using System;
using Nordalix.Satsuma.Data;
using Nordalix.Satsuma.Client;

namespace Nordalix.Satsuma.Search
{
    public class AddingRecordToCartEventArgs : System.EventArgs
    {
        #region Fields (2)
        private XmlRecords<CrmXmlRecord> _crmRecords;
        private CartItem _item;
        #endregion

        #region Constructors (1)

        internal AddingRecordToCartEventArgs(CartItem item, XmlRecords<CrmXmlRecord> crmRecords)
        {
            if (item == null)
            {
                throw new System.Exception("The parameter [item] cannot be null.");
            }

            _item = item;
            // crmRecords is not checked and may be null.
            _crmRecords = crmRecords;
        }

        #endregion

        #region Properties (2)
        public XmlRecords<CrmXmlRecord> CrmRecords
        {
            get
            {
                return _crmRecords;
            }
        }

        public CartItem Item
        {
            get
            {
                return _item;
            }
        }
        #endregion
    }
}
