using System;
using System.Collections.Specialized;
using System.Linq;

namespace Nordalix.Satsuma.Par.Core.OneByOne
{
    internal class ShoppingCartUpdatedEventArgs : EventArgs
    {
        private int _recordsInShoppingCart;
        /// <summary>
        /// Type of update.
        /// </summary>
        private ShoppingCartUpdateType _updateType;
        /// <summary>
        /// Company record's Org-nr or company record's PAR-id if some child has been added, changed or deleted.
        /// </summary>
        private string _updatedCompany = String.Empty;
        /// <summary>
        /// Contact person record's PAR-id if some child has been added, changed or deleted.
        /// </summary>
        private StringCollection _updatedPersons = new StringCollection();
        
        public ShoppingCartUpdatedEventArgs(ShoppingCartUpdateType updateType, ParXmlRecord parRecord)
        {
            this._updateType = updateType;
            if (Nordalix.Satsuma.Data.TableType.Company == parRecord.Type)
            {
                UpdatedCompany = parRecord.GetValue("field-45", String.Empty);
            }
            else if (Nordalix.Satsuma.Data.TableType.Person == parRecord.Type)
            {
                this.AddUpdatePerson(parRecord.GetValue("field-30", String.Empty));
            }
        }
        
        /// <summary>
        /// Gets number of records in shopping cart.
        /// </summary>
        public Int32 NumberOfRecordsInShoppingCart
        {
            get { return this._recordsInShoppingCart; }
            set { this._recordsInShoppingCart = value; }
        }
        
        /// <summary>
        /// Gets company record's Org-nr or company record's PAR-id if some child has been added, changed or deleted.
        /// </summary>
        public string UpdatedCompany
        {
            get
            {
                return this._updatedCompany;
            }
            set { this._updatedCompany = value; }
        }
        /// <summary>
        /// Contact person records' Par-ids.
        /// </summary>
        public StringCollection UpdatedPersons
        {
            get
            {
                return this._updatedPersons;
            }
        }

        public ShoppingCartUpdateType UpdateType
        {
            get { return this._updateType; }
        }

        /// <summary>
        /// Adds new Par-id to updated persons list.
        /// </summary>
        /// <param name="parid">Par-id to add.</param>
        public void AddUpdatePerson(string parid)
        {
            if (!this._updatedPersons.Contains(parid))
            {
                this._updatedPersons.Add(parid);
            }
        }
    }
}
