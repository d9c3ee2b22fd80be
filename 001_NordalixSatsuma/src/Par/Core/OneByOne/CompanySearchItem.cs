using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

using log4net;

using Nordalix.Satsuma.Data;
using Nordalix.Satsuma.Search;
using Nordalix.Satsuma.Utility.Core;

namespace Nordalix.Satsuma.Par.Core.OneByOne
{
    /// <summary>
    /// Interaction logic for CompanySearchItem.xaml
    /// </summary>
    internal partial class CompanySearchItem : ListBoxItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CompanySearchItem"/> class.
        /// </summary>
        /// <param name="store">The carts.</param>
        /// <param name="bipRecord">The company's record.</param>
        public CompanySearchItem(Store store, BipXmlRecord bipRecord)
        {
            InitializeComponent();
            DataContext = this;

            _bipRecord = bipRecord;
            _store = store;

            _store.CartChanged += Store_CartChanged;
            Loaded += (s, e) => { _store.CartChanged -= Store_CartChanged; _store.CartChanged += Store_CartChanged; IsInCart = _store.IsRecordInCart(_bipRecord); };
            Unloaded += (s, e) => _store.CartChanged -= Store_CartChanged;
        }

        /// <summary>
        /// Gets the BIP record of company.
        /// </summary>
        public BipXmlRecord BipRecord { get => _bipRecord; }

        /// <summary>
        /// Gets or sets the address of the company.
        /// </summary>
        /// <value>The company's address.</value>
        protected string Address1
        {
            get => (string)GetValue(Address1Property);
            set => SetValue(Address1Property, value);
        }

        /// <summary>
        /// Gets or sets the city and zipcode of the company.
        /// </summary>
        /// <value>The companies city and zipcode.</value>
        protected string Address2
        {
            get => (string)GetValue(Address2Property);
            set => SetValue(Address2Property, value);

        }

        /// <summary>
        /// Gets or sets the tool tip for Buy button when disabled.
        /// </summary>
        /// <value>The tooltip string.</value>
        protected string BuyToolTip
        {
            get => (string)GetValue(BuyToolTipProperty);
            set => SetValue(BuyToolTipProperty, value);

        }

        /// <summary>
        /// Gets or sets the classification or description of the company.
        /// </summary>
        /// <value>The companies classification or description.</value>
        protected string Classification
        {
            get => (string)GetValue(ClassificationProperty);
            set => SetValue(ClassificationProperty, value);

        }

        /// <summary>
        /// Gets or sets the company number.
        /// </summary>
        /// <value>The company number.</value>
        protected string CompanyNumber
        {
            get => (string)GetValue(CompanyNumberProperty);
            set => SetValue(CompanyNumberProperty, value);

        }

        /// <summary>
        /// Gets or sets the company number header.
        /// </summary>
        /// <value>The company number header.</value>
        protected string CompanyNumberHeader
        {
            get => (string)GetValue(CompanyNumberHeaderProperty);
            set => SetValue(CompanyNumberHeaderProperty, value);
        }

        /// <summary>
        /// Gets or sets the country.
        /// </summary>
        /// <value>The country.</value>
        protected string Country
        {
            get => (string)GetValue(CountryProperty);
            set => SetValue(CountryProperty, value);
        }

        /// <summary>
        /// Gets or sets the country header.
        /// </summary>
        /// <value>The country header.</value>
        protected string CountryHeader
        {
            get => (string)GetValue(CountryHeaderProperty);
            set => SetValue(CountryHeaderProperty, value);
        }

        /// <summary>
        /// Gets or sets the empty person list header.
        /// </summary>
        /// <value>The empty person list header.</value>
        protected string EmptyPersonListHeader
        {
            get => (string)GetValue(EmptyPersonListHeaderProperty);
            set => SetValue(EmptyPersonListHeaderProperty, value);
        }

        /// <summary>
        /// Gets or sets the tool tip for Hide person button.
        /// </summary>
        /// <value>The tooltip string.</value>
        protected string HidePersonsToolTip
        {
            get => (string)GetValue(HidePersonToolTipProperty);
            set => SetValue(HidePersonToolTipProperty, value);

        }

        /// <summary>
        /// Gets or sets a value indicating whether the buy company button is enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if buy company button is enabled; otherwise, <c>false</c>.</value>
        protected bool IsBuyCompanyEnabled
        {
            get => (bool)GetValue(IsBuyCompanyEnabledProperty);
            set => SetValue(IsBuyCompanyEnabledProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is in the cart.
        /// </summary>
        /// <value>
        /// <c>true</c> if the item is in cart; otherwise, <c>false</c>.
        /// </value>
        protected bool IsInCart
        {
            get => (bool)GetValue(IsInCartProperty);
            set => SetValue(IsInCartProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has a list of persons
        /// that can be loaded.
        /// </summary>
        /// <value>
        /// <c>true</c> if the item has a list of persons that can be loaded; otherwise, <c>false</c>.
        /// </value>
        protected bool IsPersonListAllowed
        {
            get => (bool)GetValue(IsPersonListAllowedProperty);
            set => SetValue(IsPersonListAllowedProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is enabled and has
        /// personns that can be loaded.
        /// </summary>
        /// <value>
        /// <c>true</c> if the item has a list of persons that can be loaded; otherwise, <c>false</c>.
        /// </value>
        protected bool IsPersonListEnabled
        {
            get => (bool)GetValue(IsPersonListEnabledProperty);
            set => SetValue(IsPersonListEnabledProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has loaded the list of persons.
        /// </summary>
        /// <value>
        /// <c>true</c> if the item has loaded a list of persons; otherwise, <c>false</c>.
        /// </value>
        protected bool IsPersonListLoaded { 
            get => (bool)GetValue(IsPersonListLoadedProperty);
            set => SetValue(IsPersonListLoadedProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance shows the list of persons.
        /// </summary>
        /// <value>
        /// <c>true</c> if the item shows a list of persons; otherwise, <c>false</c>.
        /// </value>
        protected bool IsPersonListVisible
        {
            get => (bool)GetValue(IsPersonListVisibleProperty);
            set => SetValue(IsPersonListVisibleProperty, value);
        }

        protected bool IsSubscribed
        {
            get => (bool)GetValue(IsSubscribedProperty);
            set => SetValue(IsSubscribedProperty, value);
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The company's name.</value>
        protected string Name
        {
            get => (string)GetValue(NameProperty);
            set => SetValue(NameProperty, value);
        }

        /// <summary>
        /// Gets or sets the parid.
        /// </summary>
        /// <value>The company's parid.</value>
        protected string Parid
        {
            get => (string)GetValue(ParidProperty);
            set => SetValue(ParidProperty, value);
        }

        /// <summary>
        /// Gets or sets the parid header.
        /// </summary>
        /// <value>The parid header.</value>
        protected string ParidHeader
        {
            get => (string)GetValue(ParidHeaderProperty);
            set => SetValue(ParidHeaderProperty, value);
        }

        /// <summary>
        /// Gets or sets the phone number.
        /// </summary>
        /// <value>The company's phone number.</value>
        protected string Phone
        {
            get => (string)GetValue(PhoneProperty);
            set => SetValue(PhoneProperty, value);
        }

        /// <summary>
        /// Gets or sets the phone header.
        /// </summary>
        /// <value>The phone header.</value>
        protected string PhoneHeader
        {
            get => (string)GetValue(PhoneHeaderProperty);
            set => SetValue(PhoneHeaderProperty, value);
        }

        /// <summary>
        /// Gets or sets the tool tip for Show person button.
        /// </summary>
        /// <value>The tooltip string.</value>
        protected string ShowPersonsToolTip
        {
            get => (string)GetValue(ShowPersonsToolTipProperty);
            set => SetValue(ShowPersonsToolTipProperty, value);

        }

        /// <summary>
        /// Gets or sets the tool tip for Undo buy button when enabled.
        /// </summary>
        /// <value>The tooltip string.</value>
        protected string UndoBuyToolTip
        {
            get => (string)GetValue(UndoBuyToolTipProperty);
            set => SetValue(UndoBuyToolTipProperty, value);

        }

        /// <summary>
        /// Gets or sets the buy company button text.
        /// </summary>
        /// <value>The buy button text.</value>
        protected string BuyButtonText
        {
            get => (string)GetValue(BuyButtonTextProperty);
            set => SetValue(BuyButtonTextProperty, value);

        }

        /// <summary>
        /// Gets or sets the buy company button text when company is in cart.
        /// </summary>
        /// <value>The tooltip string.</value>
        protected string InCartButtonText
        {
            get => (string)GetValue(InCartButtonTextProperty);
            set => SetValue(InCartButtonTextProperty, value);

        }

        /// <summary>
        /// Gets or sets the show person button text.
        /// </summary>
        /// <value>The show person button text.</value>
        protected string ShowPersonsText
        {
            get => (string)GetValue(ShowPersonsTextProperty);
            set => SetValue(ShowPersonsTextProperty, value);

        }

        /// <summary>
        /// Gets or sets the hide person button text.
        /// </summary>
        /// <value>The hide person button text.</value>
        protected string HidePersonsText
        {
            get => (string)GetValue(HidePersonsTextProperty);
            set => SetValue(HidePersonsTextProperty, value);

        }

        /// <summary>
        /// Handles the Click event of the BuyButton control.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void BuyButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Cursor = Cursors.Wait;
                Threading.WaitForPriority(DispatcherPriority.Background);
                _store.TryAddRecordToShoppingCart(_bipRecord);
            }
            catch (Exception ex)
            {
                Cursor = Cursors.Arrow;

                MessageBox.Show(ex.Message,
                    LanguageBundle.GetString("Application.OneByOne"),
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            finally
            {
                Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Handles the Click event of the HidePersonButton control.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void HidePersonButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                IsPersonListVisible = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message,
                    LanguageBundle.GetString("Application.OneByOne"),
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Handles the Click event of the ShowPersonButton control.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void ShowPersonButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                Threading.WaitForPriority(DispatcherPriority.Background);
                ShowPersons();
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;

                MessageBox.Show(ex.Message,
                    LanguageBundle.GetString("Application.OneByOne"),
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Retrieves and adds a list of sub record items.
        /// </summary>
        private void ShowPersons()
        {
            if (_bipPersonRecords == null)
            {
                _bipPersonRecords = _store.SearchForPersons(_bipRecord);

                UniformGrid itemsGrid = GuiUtility.FindChild<UniformGrid>(this, "PersonItemsGrid");

                if (itemsGrid != null)
                {
                    foreach (ParXmlRecord bipPersonRecord in _bipPersonRecords)
                    {
                        itemsGrid.Children.Add(new PersonSearchItem(_store, bipPersonRecord));
                    }
                }
            }

            IsPersonListLoaded = _bipPersonRecords != null && _bipPersonRecords.Count > 0;
            IsPersonListVisible = true;
        }

        /// <summary>
        /// Updates the selected companies and persons when the store has received
        /// or just send a change event.
        /// </summary>
        /// <param name="sender">The event source.</param>
        /// <param name="e">The <see cref="CartChangedEventArgs"/> instance containing the event data.</param>
        private void Store_CartChanged(object sender, CartChangedEventArgs e)
        {
            try
            {
                if (e.BipRecord != null)
                {
                    if (e.BipRecord.Type == TableType.Company)
                    {
                        if (e.BipRecord.Equals(_bipRecord))
                        {
                            if (e.Change == CartChange.Added)
                            {
                                IsInCart = true;
                            }
                            else if (e.Change == CartChange.Removed)
                            {
                                IsInCart = false;
                            }
                        }
                        else if (_store.Dispatcher.SelectMode == SearchSelectMode.Single ||
                            _store.Dispatcher.Mode == SearchMode.Current)
                        {
                            if (e.Change == CartChange.Added)
                            {
                                IsBuyCompanyEnabled = false;
                            }
                            else if (_store.GetCartItemCount(TableType.Company) == 0)
                            {
                                IsBuyCompanyEnabled = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message,
                    LanguageBundle.GetString("Application.OneByOne"),
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Handles the Click event of the UndoBuyButton control.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void UndoBuyButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Cursor = Cursors.Wait;
                Threading.WaitForPriority(DispatcherPriority.Background);
                _store.RemoveRecordFromCart(_bipRecord);
            }
            catch (Exception ex)
            {
                Cursor = Cursors.Arrow;

                MessageBox.Show(ex.Message,
                    LanguageBundle.GetString("Application.OneByOne"),
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            finally
            {
                Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Handles the Loaded event and sets the values.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                PhoneHeader = LanguageBundle.GetString("CompanyListItem.PhoneLabel");
                CompanyNumberHeader = LanguageBundle.GetString("CompanyListItem.OrgnoLabel");
                ParidHeader = LanguageBundle.GetString("CompanyListItem.ParidLabel");
                CountryHeader = LanguageBundle.GetString("CompanyListItem.CountryLabel");
                EmptyPersonListHeader = LanguageBundle.GetString("CompanyListItem.EmptyPersonList");

                BuyToolTip = LanguageBundle.GetString("Item.BuyButtonToolTip");
                UndoBuyToolTip = LanguageBundle.GetString("Item.UndoBuyButtonToolTip");

                BuyButtonText = LanguageBundle.GetString("Item.BuyButtonText");
                InCartButtonText = LanguageBundle.GetString("Item.InCartButtonText");

                int numberOfPersons = _bipRecord.NumberOfChildren;
                int maxHits = ((ParConfig)_store.Dispatcher.Client.Config).MaxNumberOfHits * 2;

                if (numberOfPersons > 0)
                {
                    ShowPersonsToolTip = LanguageBundle.GetString("CompanySearchItem.ShowPersonListButtonToolTip");
                    HidePersonsToolTip = LanguageBundle.GetString("CompanySearchItem.HidePersonListButtonToolTip");

                    if (numberOfPersons > 1)
                    {
                        if (numberOfPersons > maxHits)
                        {
                            ShowPersonsText = LanguageBundle.GetString(
                                "CompanySearchItem.ShowPersonListButtonTextLimited",
                                $"{maxHits:#,0}",
                                $"{numberOfPersons:#,0}");
                        }
                        else
                        {
                            ShowPersonsText = LanguageBundle.GetString(
                                "CompanySearchItem.ShowPersonListButtonText",
                                $"{numberOfPersons:#,0}");
                        }
                        

                        HidePersonsText = LanguageBundle.GetString("CompanySearchItem.HidePersonListButtonText");
                    }
                    else if (numberOfPersons > 0)
                    {
                        ShowPersonsText = LanguageBundle.GetString("CompanySearchItem.ShowPersonButtonText");
                        HidePersonsText = LanguageBundle.GetString("CompanySearchItem.HidePersonButtonText");
                    }
                }
                else
                {
                    ShowPersonsText = LanguageBundle.GetString("CompanySearchItem.ShowPersonMissingText");
                    ShowPersonsToolTip = String.Empty;
                }

                Name = _bipRecord.GetValue("field-46", String.Empty);
                Address1 = _bipRecord.GetValue("field-15", String.Empty);
                Address2 = $"{_bipRecord.GetValue("field-16", String.Empty)} {_bipRecord.GetValue("field-17", String.Empty)}".Trim();
                Phone = _bipRecord.GetValue("field-47", String.Empty);
                CompanyNumber = Globals.FormatCompanyNumber(_bipRecord.GetValue("field-66", String.Empty));
                Parid = _bipRecord.Id;
                Country = LanguageBundle.GetString($"ParDatabase.{_bipRecord.GetValue("field-44", String.Empty)}");

                if (!String.IsNullOrEmpty(_bipRecord.GetValue("field-77", String.Empty)) &&
                    !String.IsNullOrEmpty(_bipRecord.GetValue("field-26", String.Empty)))
                {
                    Classification = $"{_bipRecord.GetValue("field-77", String.Empty)}, {_bipRecord.GetValue("field-26", String.Empty)}";
                }
                else if (!String.IsNullOrEmpty(_bipRecord.GetValue("field-77", String.Empty)))
                {
                    Classification = _bipRecord.GetValue("field-77", String.Empty);
                }
                else if (!String.IsNullOrEmpty(_bipRecord.GetValue("field-26", String.Empty)))
                {
                    Classification = _bipRecord.GetValue("field-26", String.Empty);
                }

                IsPersonListAllowed = _store.Dispatcher.AllowPersonSearches;
                IsPersonListEnabled = _bipRecord.NumberOfChildren > 0;
                IsPersonListVisible = false;
                IsBuyCompanyEnabled = _store.Dispatcher.AllowMultiSelect || _store.CartItemCount == 0;
                IsSubscribed = _bipRecord.IsSubscribed;
            }
            catch (Exception ex)
            {
                Log.Error("CompanyListItem.UserControl_Loaded", ex);
            }
        }

        /// <summary>
        /// Logger
        /// </summary>
        protected static readonly ILog Log = ClientLog.GetLog(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Company's address dependency property.
        /// </summary>
        protected static readonly DependencyProperty Address1Property =
            DependencyProperty.Register("Address1", typeof(string), typeof(CompanySearchItem));

        /// <summary>
        /// Company's city and zipcode dependency property.
        /// </summary>
        protected static readonly DependencyProperty Address2Property =
            DependencyProperty.Register("Address2", typeof(string), typeof(CompanySearchItem));

        /// <summary>
        /// Buy tooltip dependency property.
        /// </summary>
        protected static readonly DependencyProperty BuyToolTipProperty =
            DependencyProperty.Register("BuyToolTip", typeof(string), typeof(CompanySearchItem));

        /// <summary>
        /// Company's classification dependency property.
        /// </summary>
        protected static readonly DependencyProperty ClassificationProperty =
            DependencyProperty.Register("Classification", typeof(string), typeof(CompanySearchItem));

        /// <summary>
        /// Company's org.no/company number dependency property.
        /// </summary>
        protected static readonly DependencyProperty CompanyNumberProperty =
            DependencyProperty.Register("CompanyNumber", typeof(string), typeof(CompanySearchItem));

        /// <summary>
        /// Company's org.no/company number header dependency property.
        /// </summary>
        protected static readonly DependencyProperty CompanyNumberHeaderProperty =
            DependencyProperty.Register("CompanyNumberHeader", typeof(string), typeof(CompanySearchItem));

        /// <summary>
        /// Company's country dependency property.
        /// </summary>
        protected static readonly DependencyProperty CountryProperty =
            DependencyProperty.Register("Country", typeof(string), typeof(CompanySearchItem));

        /// <summary>
        /// Company's country header dependency property.
        /// </summary>
        protected static readonly DependencyProperty CountryHeaderProperty =
            DependencyProperty.Register("CountryHeader", typeof(string), typeof(CompanySearchItem));

        /// <summary>
        /// Empty person list header dependency property.
        /// </summary>
        protected static readonly DependencyProperty EmptyPersonListHeaderProperty =
            DependencyProperty.Register("EmptyPersonListHeader", typeof(string), typeof(CompanySearchItem));

        /// <summary>
        /// Hide person tooltip dependency property.
        /// </summary>
        protected static readonly DependencyProperty HidePersonToolTipProperty =
            DependencyProperty.Register("HidePersonsToolTip", typeof(string), typeof(CompanySearchItem));

        /// <summary>
        /// Indicating if the buy company button is enabled dependency property.
        /// </summary>
        protected static readonly DependencyProperty IsBuyCompanyEnabledProperty =
            DependencyProperty.Register("IsBuyCompanyEnabled", typeof(bool), typeof(CompanySearchItem), new UIPropertyMetadata());

        /// <summary>
        /// Indicating if the item is in the cart dependency property.
        /// </summary>
        protected static readonly DependencyProperty IsInCartProperty =
            DependencyProperty.Register("IsInCart", typeof(bool), typeof(CompanySearchItem), new UIPropertyMetadata());

        /// <summary>
        /// Indicating if the item has a list of persons that can be loaded dependency property.
        /// </summary>
        protected static readonly DependencyProperty IsPersonListAllowedProperty =
            DependencyProperty.Register("IsPersonListAllowed", typeof(bool), typeof(CompanySearchItem), new UIPropertyMetadata());

        /// <summary>
        /// Indicating if the item is enabled and has a list of persons that can be loaded dependency property.
        /// </summary>
        protected static readonly DependencyProperty IsPersonListEnabledProperty =
            DependencyProperty.Register("IsPersonListEnabled", typeof(bool), typeof(CompanySearchItem), new UIPropertyMetadata());

        /// <summary>
        /// Indicating if the item has loaded the list of persons dependency property.
        /// </summary>
        protected static readonly DependencyProperty IsPersonListLoadedProperty =
            DependencyProperty.Register("IsPersonListLoaded", typeof(bool), typeof(CompanySearchItem));

        /// <summary>
        /// Indicating if the item shows the list of persons dependency property.
        /// </summary>
        protected static readonly DependencyProperty IsPersonListVisibleProperty =
            DependencyProperty.Register("IsPersonListVisible", typeof(bool), typeof(CompanySearchItem), new UIPropertyMetadata());

        /// <summary>
        /// Item is already subscribed (no need for subscription).
        /// </summary>
        protected static readonly DependencyProperty IsSubscribedProperty =
            DependencyProperty.Register("IsSubscribed", typeof(bool), typeof(CompanySearchItem), new UIPropertyMetadata());

        /// <summary>
        /// Company's name dependency property.
        /// </summary>
        protected static readonly DependencyProperty NameProperty =
            DependencyProperty.Register("Name", typeof(string), typeof(CompanySearchItem));

        /// <summary>
        /// Company's parid dependency property.
        /// </summary>
        protected static readonly DependencyProperty ParidProperty =
            DependencyProperty.Register("Parid", typeof(string), typeof(CompanySearchItem));

        /// <summary>
        /// Company's parid header dependency property.
        /// </summary>
        protected static readonly DependencyProperty ParidHeaderProperty =
            DependencyProperty.Register("ParidHeader", typeof(string), typeof(CompanySearchItem));

        /// <summary>
        /// Company's phone nr dependency property.
        /// </summary>
        protected static readonly DependencyProperty PhoneProperty =
            DependencyProperty.Register("Phone", typeof(string), typeof(CompanySearchItem));

        /// <summary>
        /// Company's phone nr header dependency property.
        /// </summary>
        protected static readonly DependencyProperty PhoneHeaderProperty =
            DependencyProperty.Register("PhoneHeader", typeof(string), typeof(CompanySearchItem));

        /// <summary>
        /// Show person tooltip dependency property.
        /// </summary>
        protected static readonly DependencyProperty ShowPersonsToolTipProperty =
            DependencyProperty.Register("ShowPersonsToolTip", typeof(string), typeof(CompanySearchItem));

        /// <summary>
        /// Undo buy tooltip dependency property.
        /// </summary>
        protected static readonly DependencyProperty UndoBuyToolTipProperty =
            DependencyProperty.Register("UndoBuyToolTip", typeof(string), typeof(CompanySearchItem));

        /// <summary>
        /// Buy Button text dependency property.
        /// </summary>
        protected static readonly DependencyProperty BuyButtonTextProperty =
            DependencyProperty.Register("BuyButtonText", typeof(string), typeof(CompanySearchItem));

        /// <summary>
        /// InCart Button text dependency property.
        /// </summary>
        protected static readonly DependencyProperty InCartButtonTextProperty =
            DependencyProperty.Register("InCartButtonText", typeof(string), typeof(CompanySearchItem));

        /// <summary>
        /// Show Persons text dependency property.
        /// </summary>
        protected static readonly DependencyProperty ShowPersonsTextProperty =
            DependencyProperty.Register("ShowPersonsText", typeof(string), typeof(CompanySearchItem));

        /// <summary>
        /// Hide Persons text dependency property.
        /// </summary>
        protected static readonly DependencyProperty HidePersonsTextProperty =
            DependencyProperty.Register("HidePersonsText", typeof(string), typeof(CompanySearchItem));

        /// <summary>
        /// The entry.
        /// </summary>
        private readonly BipXmlRecord _bipRecord;

        /// <summary>
        /// The entry's children, i.e. persons.
        /// </summary>
        private XmlRecords<BipXmlRecord> _bipPersonRecords;

        /// <summary>
        /// The store.
        /// </summary>
        private readonly Store _store;
    }
}
