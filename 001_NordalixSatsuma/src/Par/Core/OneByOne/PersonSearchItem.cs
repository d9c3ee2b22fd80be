/*
 * Presents one person search result as a list entry bound to its own dependency properties, with
 * buttons that add the record to a shared Store cart or remove it. Display values are filled from
 * the record on Loaded. The entry then follows the Store's CartChanged event to keep IsInCart for
 * this record and IsParentInCart for a company that has this person as a child. The subscription
 * is made in the constructor, dropped on Unloaded and re-established on each Loaded, so an item
 * that is unloaded and loaded again keeps exactly one handler. Store errors are shown in a message
 * box instead of propagating.
 */
using log4net;
using Nordalix.Satsuma.Client;
using Nordalix.Satsuma.Data;
using Nordalix.Satsuma.Search;
using Nordalix.Satsuma.Utility.Core;
using System;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace Nordalix.Satsuma.Par.Core.OneByOne
{
    /// <summary>
	/// Interaction logic for PersonSearchItem.xaml
	/// </summary>
	internal partial class PersonSearchItem : ListBoxItem
    {
        protected static readonly log4net.ILog _log = ClientLog.GetLog(MethodInfo.GetCurrentMethod().DeclaringType);
        protected static readonly DependencyProperty ContactNameProperty = DependencyProperty.Register("ContactName", typeof(string), typeof(PersonSearchItem));
        protected static readonly DependencyProperty IsSubscribedProperty = DependencyProperty.Register("IsSubscribed", typeof(bool), typeof(PersonSearchItem));
        protected static readonly DependencyProperty ParidProperty = DependencyProperty.Register("Parid", typeof(string), typeof(PersonSearchItem));
        protected static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(PersonSearchItem));
        /// <summary>
        /// Both cart flags start false and change only in UserControl_Loaded and Store_CartChanged.
        /// </summary>
        protected static readonly DependencyProperty IsInCartProperty = DependencyProperty.Register("IsInCart", typeof(bool), typeof(PersonSearchItem), new UIPropertyMetadata());
        protected static readonly DependencyProperty IsParentInCartProperty = DependencyProperty.Register("IsParentInCart", typeof(bool), typeof(PersonSearchItem), new UIPropertyMetadata());
        protected static readonly DependencyProperty ParidHeaderProperty = DependencyProperty.Register("ParidHeader", typeof(string), typeof(PersonSearchItem), new UIPropertyMetadata());
        protected static readonly DependencyProperty BuyButtonTextProperty = DependencyProperty.Register("BuyButtonText", typeof(string), typeof(PersonSearchItem), new UIPropertyMetadata());
        protected static readonly DependencyProperty InCartButtonTextProperty = DependencyProperty.Register("InCartButtonText", typeof(string), typeof(PersonSearchItem), new UIPropertyMetadata());

        /// <summary>
        /// The record this entry displays; cart change records are compared with it through Equals
        /// and IsChild.
        /// </summary>
        private BipXmlRecord _bipRecord;
		
		private Store _store;
        public PersonSearchItem(Store store, BipXmlRecord bipRecord)
        {
            InitializeComponent();
            this.DataContext = this;
            _bipRecord = bipRecord;
            _store = store;
            // This first subscription is removed and re-added by UserControl_Loaded, which keeps
            // the handler count at one.
            _store.CartChanged += new CartChangedEventHandler(Store_CartChanged);
            this.Unloaded += new RoutedEventHandler(UserControl_Unloaded);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // A new delegate for the same method and instance matches the earlier registration and
            // removes it, so the Store stops holding a reference to the unloaded item.
            _store.CartChanged -= new CartChangedEventHandler(Store_CartChanged);
        }

        protected string ContactName
		{
			get
			{
				return (string)GetValue(ContactNameProperty);
			}
			
			set
			{
				SetValue(ContactNameProperty, value);
			}
		}

		protected bool IsSubscribed
		{
			get
			{
				return (bool)GetValue(IsSubscribedProperty);
			}
			
			set
			{
				SetValue(IsSubscribedProperty, value);
			}
		}

		protected string Parid
		{
			get
			{
				return (string)GetValue(ParidProperty);
			}
			
			set
			{
				SetValue(ParidProperty, value);
			}
		}

		protected string Title
		{
			get
			{
				return (string)GetValue(TitleProperty);
			}
			
			set
			{
				SetValue(TitleProperty, value);
			}
		}

		protected bool IsInCart
		{
			get
			{
				return (bool)GetValue(IsInCartProperty);
			}
			
			set
			{
				SetValue(IsInCartProperty, value);
			}
		}

		protected bool IsParentInCart
		{
			get
			{
				return (bool)GetValue(IsParentInCartProperty);
			}
			
			set
			{
				SetValue(IsParentInCartProperty, value);
			}
		}

		protected string ParidHeader
		{
			get
			{
				return (string)GetValue(ParidHeaderProperty);
			}
			
			set
			{
				SetValue(ParidHeaderProperty, value);
			}
		}
		
		protected string BuyButtonText
		{
			get
			{
				return (string)GetValue(BuyButtonTextProperty);
			}
			
			set
			{
				SetValue(BuyButtonTextProperty, value);
			}
		}
		
		protected string InCartButtonText
		{
			get
			{
				return (string)GetValue(InCartButtonTextProperty);
			}
			
			set
			{
				SetValue(InCartButtonTextProperty, value);
			}
		}
		
		public BipXmlRecord BipRecord
		{
			get
			{
				return _bipRecord;
			}
		}

        /// <summary>
        /// Adds the record through the Store; IsInCart is not set here and changes only through
        /// Store_CartChanged or the next Loaded.
        /// </summary>
        private void BuyButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Cursor = Cursors.Wait;
                Threading.WaitForPriority(System.Windows.Threading.DispatcherPriority.Background);
                this._store.TryAddRecordToShoppingCart(this._bipRecord);
            }
            catch (Exception ex)
            {
                // Resets the cursor before the message box so the box does not appear under a wait
                // cursor; finally sets it again on every path.
                this.Cursor = Cursors.Arrow;
                MessageBox.Show(ex.Message, LanguageBundle.GetString("Application.OneByOne"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
        }

        private void Store_CartChanged(object sender, CartChangedEventArgs e)
        {
            try
            {
                // Events without a record, and records of other table types, leave both flags
                // unchanged.
                if (e.BipRecord != null)
                {
                    if (e.BipRecord.Type == Nordalix.Satsuma.Data.TableType.Person)
                    {
                        // Only an event for this very record changes IsInCart; change kinds other
                        // than Added and Removed are ignored.
                        if (e.BipRecord.Equals(this._bipRecord))
                        {
                            switch (e.Change)
                            {
                                case CartChange.Added:
                                    this.IsInCart = true;
                                    break;
                                case CartChange.Removed:
                                    this.IsInCart = false;
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    else if (e.BipRecord.Type == Nordalix.Satsuma.Data.TableType.Company)
                    {
                        // For a company that has this person as a child, Added sets IsParentInCart
                        // and every other change kind clears it, unlike the person case above.
                        if (e.BipRecord.IsChild(this._bipRecord))
                        {
                            if (e.Change == CartChange.Added)
                            {
                                this.IsParentInCart = true;
                            }
                            else
                            {
                                this.IsParentInCart = false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, LanguageBundle.GetString("Application.OneByOne"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        private void UndoBuyButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Like buying, this leaves IsInCart to Store_CartChanged; a failure is shown in a
                // message box and both flags stay as they were.
                this._store.RemoveRecordFromCart(this._bipRecord);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, LanguageBundle.GetString("Application.OneByOne"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing first means repeated loads never stack handlers: the constructor's
            // handler, or one left by an earlier Loaded, is removed before one is added.
            _store.CartChanged -= new CartChangedEventHandler(Store_CartChanged);
            _store.CartChanged += new CartChangedEventHandler(Store_CartChanged);
            this.ParidHeader = LanguageBundle.GetString("PersonListItem.ParidLabel");
			this.BuyButtonText = LanguageBundle.GetString("Item.BuyButtonText");
			this.InCartButtonText = LanguageBundle.GetString("Item.InCartButtonText");
            // Joins the two fields with one space, each defaulting to empty; values "A" and "B"
            // give "A B", and when both are missing the name is a single space.
            this.ContactName = string.Format("{0} {1}", this._bipRecord.GetValue("field-4", string.Empty), this._bipRecord.GetValue("field-5", string.Empty));
            this.Parid = this._bipRecord.Id;
            this.Title = this._bipRecord.GetValue("field-8", string.Empty);
            this.IsSubscribed = this._bipRecord.IsSubscribed;
            // Both flags are read from the Store here because cart changes made while the item was
            // unloaded reached no handler.
            this.IsInCart = this._store.IsRecordInCart(this._bipRecord);
            this.IsParentInCart = this._store.IsParentRecordInCart(this._bipRecord);
        }
    }
}
