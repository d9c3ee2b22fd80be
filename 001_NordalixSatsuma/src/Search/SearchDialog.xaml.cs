/*
 * Lets a user search for company records through the store's search manager, show the hits in a
 * result list, and collect chosen records in a shopping cart that is processed when the user
 * finishes. The constructor takes the store and restores the saved window geometry. Window_Loaded
 * localizes texts, lays out the search box and subscribes to store and search-manager events.
 * Window_ContentRendered starts a 200 ms timer whose single tick may run an automatic search in
 * Current mode and, on exactly one hit, add that company and its matched persons to the cart. Cart
 * changes arrive as store events that update the cart list and the Finish button, and most
 * handlers catch exceptions and show them in a warning box so the dialog stays usable.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Automation.Peers;
using System.Windows.Navigation;
using System.Windows.Threading;
using Automation = System.Windows.Automation;
using log4net;
using Nordalix.Satsuma;
using Nordalix.Satsuma.Client;
using Nordalix.Satsuma.Data;
using Nordalix.Satsuma.Gui;
using Nordalix.Satsuma.Par;
using Nordalix.Satsuma.Par.Core.OneByOne;
using Nordalix.Satsuma.Utility.Core;

namespace Nordalix.Satsuma.Search
{
    /// <summary>
    /// Interaction logic for SearchDialog.xaml
    /// </summary>
    public partial class SearchDialog :
                Window
    {
        /// <summary>
		/// The readonly log instance.
		/// </summary>
		private static readonly log4net.ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        //Dependency properties to be able to bind
		//the texts as DynamicResource.
        private const bool _status = false;

        #region SearchResultHeader
        public string SearchResultHeader {
            get { return (string)this.GetValue(SearchResultHeaderProperty); }
            set { this.SetValue(SearchResultHeaderProperty, value); }
        }

        public static readonly DependencyProperty SearchResultHeaderProperty =
            DependencyProperty.Register("SearchResultHeader", typeof(string),
            typeof(ClientItem));
        #endregion SearchResultHeader

        #region ShoppingCartHeader
        public string ShoppingCartHeader {
            get { return (string)this.GetValue(ShoppingCartHeaderProperty); }
            set { this.SetValue(ShoppingCartHeaderProperty, value); }
        }

        public static readonly DependencyProperty ShoppingCartHeaderProperty =
            DependencyProperty.Register("ShoppingCartHeader", typeof(string),
            typeof(ClientItem));
        #endregion ShoppingCartHeader

        /// <summary>
        /// Reads the constant _status, so it returns false for every instance.
        /// </summary>
        public bool Status => _status;

        /// <summary>
        /// Store passed to the constructor; it supplies the search manager, the cart operations,
        /// the client settings and the events this dialog subscribes to in Window_Loaded.
        /// </summary>
        private readonly Store _store;
        /// <summary>
        /// Created in Window_ContentRendered; Timer_Tick stops it and sets it to null on the first
        /// tick, so each timer created here fires once.
        /// </summary>
        private DispatcherTimer _timer;

        public SearchDialog(Store store)
        {
            // A null store is rejected before InitializeComponent, so every handler below can
            // dereference _store without checking.
            if (store == null) {
                throw new Exception("The parameter [null] cannot be null.");
            }

            _store = store;

            InitializeComponent();

            // Pointing DataContext at the dialog itself lets XAML bindings resolve
            // SearchResultHeader and ShoppingCartHeader on this instance.
            this.DataContext = this;

            // For the Easy client type the dialog is kept above other windows and centered on
            // screen; other types keep the placement from the XAML.
            if (_store.Dispatcher.Client.ClientApplicationType == ClientApplicationType.Easy) {
                Topmost = true;
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            // Restore the window size.
            try {
                // Any failure while restoring is swallowed, so missing or unreadable saved
                // geometry leaves the default size; Window_Closing saves it with the same helper.
                var dialogUtility = new DialogUtility(this);
                dialogUtility.LoadSizeAndPosition();
            }
            catch { }
        }

        private void ApplySearchOptions()
        {
            Cursor = Cursors.Wait;

            try {
                // Validation runs first; if it throws, the panel stays open, nothing is applied
                // and the message is shown in the catch block.
                _store.SearchManager.ValidateOptions();

                SearchOptionsBorder.Visibility = Visibility.Collapsed;

                // Waiting at Background priority lets the collapsed options panel render before
                // ApplyOptions runs, which may take a while under the wait cursor.
                Threading.WaitForPriority(DispatcherPriority.Background);

                _store.SearchManager.ApplyOptions();

                // The search button is re-enabled only if the applied options allow searching.
                EnableSearchButton(_store.SearchManager.IsSearchEnabled);
            }
            catch (Exception exc) {
                Cursor = Cursors.Arrow;

                MessageBox.Show(exc.Message,
							LanguageBundle.GetString("Application.OneByOne"),
							MessageBoxButton.OK,
							MessageBoxImage.Warning);

            }
            finally {
                Cursor = Cursors.Arrow;
            }
        }

        private void AutoAddItemsToCart(XmlRecords<BipXmlRecord> cRecords)
        {
            // Check that exactly one company was found.
            if (cRecords == null || cRecords.Count != 1) return;

            // The single hit is offered to the cart; TryAddRecordToShoppingCart may leave it out,
            // which the IsRecordInCart check below detects.
            var company = cRecords[0];
            _store.TryAddRecordToShoppingCart(company);

            // Check if the company was actually added to the cart, if not we skip the person search.
            if (!_store.IsRecordInCart(company)) {
                return;
            }

            // Persons are skipped only when the config is a ParConfig with
            // OneByOneAllowSearchPerson false; any other config type makes the cast yield null and
            // the person step runs.
            var parConfig = _store.Dispatcher.Client.Config as ParConfig;
            if (parConfig != null && !parConfig.OneByOneAllowSearchPerson) {
                return;
            }

            // Each person cart item matched on the company is added in turn; an empty sequence
            // adds nothing.
            var items = _store.GetPersonCartItemsMatchedOnCompany(company);
            foreach (var item in items) {
                _store.AddItemToCart(item);
            }

        }

        private void ClearSearchResult()
        {
            // Empties the hit list and shows the default information text. Each Background wait
            // lets the UI repaint between clearing the list and showing the text.
            SearchResultList.Items.Clear();

            Threading.WaitForPriority(DispatcherPriority.Background);

            SearchResultInformation.Text = LanguageBundle.GetString("SearchDialog.SearchResultInformation");
            SearchResultInformation.Visibility = Visibility.Visible;

            Threading.WaitForPriority(DispatcherPriority.Background);
        }

        private void CloseButton_Click(object sender,
       									RoutedEventArgs e)
        {
            // Setting DialogResult to false ends the modal dialog with a cancel result; Close then
            // raises Window_Closing, which saves the geometry.
            this.DialogResult = false;
            this.Close();

            // For Easy clients incorrectly saved records are handled after closing, even though no
            // cart was processed on this path.
            if (this._store.Dispatcher.Client.ClientApplicationType == ClientApplicationType.Easy) {
                _store.HandleIncorrectlySavedRecords();
            }
        }

        private void CompanyListItem_SelectItem(object sender, EventArgs e)
        {
            // Keeps the list's selection in step with the item that raised the event; the
            // reference check avoids reassigning an already selected item.
            if (SearchResultList != null) {
                if (!object.ReferenceEquals(SearchResultList.SelectedItem, sender)) {
                    SearchResultList.SelectedItem = sender;
                }
            }
        }

        private void EnableDisable(bool enable)
        {
            // Only the shopping cart panel is toggled; ShowHideSelectClientControl uses this to
            // block cart input while the client selector is shown.
            ShoppingCartPanel.IsEnabled = enable;
        }

        private void EnableSearchButton(bool enable)
        {
            // The search icon is reassigned on every call before the enabled state is set.
            SearchButton.Image = new System.Windows.Media.Imaging.BitmapImage(
                new Uri("pack://application:,,,/Satsuma2;component/Images/search_icon.png", UriKind.Absolute));
            SearchButton.IsEnabled = enable;
        }

        private void FinishButton_Click(object sender,
       									RoutedEventArgs e)
        {
            try {
                // The override cursor shows the wait cursor over every control while the cart is
                // processed.
                Mouse.OverrideCursor = Cursors.Wait;

                // DialogResult is set to true and the dialog closed only when ProcessCart returns
                // normally; on an exception the error is logged and shown and the dialog stays
                // open.
                _store.ProcessCart();

                this.DialogResult = true;
                this.Close();
            }
            catch (Exception exc) {
                Cursor = Cursors.Arrow;

                _log.Error("SearchDialog.FinishButton_Click", exc);

                MessageBox.Show(exc.Message,
							LanguageBundle.GetString("Application.OneByOne"),
							MessageBoxButton.OK,
							MessageBoxImage.Warning);
            }
            finally {
                // Runs on success and failure alike: Easy clients handle incorrectly saved
                // records, and the override cursor is then set to the arrow.
                if (_store.Dispatcher.Client.ClientApplicationType == ClientApplicationType.Easy) {
                    _store.HandleIncorrectlySavedRecords();
                }

                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void InvokeSearch()
        {
            // Raises the search button's click through its automation invoke pattern, so the
            // search takes the same path as a user click through SearchButton_Click; nothing
            // happens while the button is disabled.
            if (SearchButton.IsEnabled) {
                var peer = new ButtonAutomationPeer(SearchButton);
                var invokePeer = peer.GetPattern(PatternInterface.Invoke) as Automation.Provider.IInvokeProvider;
                if (invokePeer != null) {
                    invokePeer.Invoke();
                }
            }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // The client selector overlay takes precedence: Return confirms its choice through
            // InvokeReturn and Escape hides it.
            if (SelectClientControl.Visibility == Visibility.Visible) {
                switch (e.Key) {
                    case Key.Return:
                        SelectClientControl.InvokeReturn();
                        e.Handled = true;
                        break;
                    case Key.Escape:
                        ShowHideSelectClientControl(false);
                        e.Handled = true;
                        break;
                }
            }
            else if (SearchOptionsBorder.Visibility == Visibility.Visible) {
                if (e.Key == Key.Escape) {
                    SearchOptionsBorder.Visibility = Visibility.Collapsed;
                    e.Handled = true;
                }
                else if (e.Key == Key.Return) {
                    ApplySearchOptions();
                    e.Handled = true;
                }
            }
            base.OnPreviewKeyDown(e);
        }

        private void Search()
        {
            Threading.WaitForPriority(DispatcherPriority.Background);
            // Shows the searching text before the search; ClearSearchResult then resets the list
            // and the information text.
            SearchResultInformation.Text = LanguageBundle.GetString("SearchDialog.Searching");
            Threading.WaitForPriority(DispatcherPriority.Background);

            ClearSearchResult();

            Threading.WaitForPriority(DispatcherPriority.Background);

            // One CompanySearchItem is added for each record SearchForCompanies returns.
            foreach (var record in _store.SearchForCompanies()) {
                SearchResultList.Items.Add(new CompanySearchItem(_store, record));
            }

            if (SearchResultList.Items.Count > 0) {
                // The header shows the number of listed hits and the store's total for the last
                // search, both formatted with the current culture's group separator, for example
                // 12345 as 12,345 under en-US. The cast assumes the store is a OneByOneStore;
                // otherwise it throws and the caller's catch shows the message.
                SearchResultText.Text = string.Format("{0} {1}", LanguageBundle.GetString("SearchDialog.SearchResultHeader"), LanguageBundle.GetString("SearchDialog.SearchHits", string.Format("{0:#,0}", SearchResultList.Items.Count), string.Format("{0:#,0}", ((OneByOneStore)_store).TotalNumberOfHitsInLastCompanySearch)));
                SearchResultInformation.Visibility = Visibility.Hidden;
            }
            else {
                SearchResultText.Text = LanguageBundle.GetString("SearchDialog.SearchResultHeader");
                SearchResultInformation.Text = LanguageBundle.GetString("SearchDialog.NoSearchResultInformation");
                SearchResultInformation.Visibility = Visibility.Visible;
            }
        }

        private void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            // Guards against invocations while the button is disabled, including calls made during
            // a running search.
            if (!SearchButton.IsEnabled) {
                return;
            }

            try {
                Cursor = Cursors.Wait;

                // The button stays disabled during the search so further clicks cannot start
                // another; the finally block restores it from IsSearchEnabled whether the search
                // succeeded or threw.
                EnableSearchButton(false);

                Threading.WaitForPriority(DispatcherPriority.Background);

                Search();
            }
            catch (Exception exc) {
                Cursor = Cursors.Arrow;

                _log.Error("SearchDialog.SearchButton_Click", exc);

                MessageBox.Show(exc.Message,
							LanguageBundle.GetString("Application.OneByOne"),
							MessageBoxButton.OK,
							MessageBoxImage.Warning);
            }
            finally {
                EnableSearchButton(_store.SearchManager.IsSearchEnabled);
                Cursor = Cursors.Arrow;
            }
        }

        private void SearchCurrentNoResultsMessage_ButtonClick(object sender,
       														RoutedEventArgs e)
        {
            // With a BipId set, the message's button closes the dialog with a false result;
            // otherwise it only hides the message. Timer_Tick picks the button text to match these
            // two cases.
            if (!string.IsNullOrEmpty(_store.SearchManager.BipId)) {
                this.DialogResult = false;
                this.Close();
            }
            else {
                SearchCurrentNoResultsMessage.Visibility = Visibility.Hidden;
            }
        }

        private void SearchManager_InvalidateSearch(object sender,
       												EventArgs e)
        {
            // Shown hits are dropped when the search manager signals that its criteria changed;
            // this is skipped while the button is disabled, which includes the time a search is
            // running.
            if (!SearchButton.IsEnabled) {
                return;
            }

            if (SearchResultList.Items.Count > 0) {
                ClearSearchResult();
            }
        }

        private void SearchManager_InvokeSearch(object sender, EventArgs e)
        {
            InvokeSearch();
        }

        private void SearchManager_IsSearchEnabledChanged(object sender,
        												EventArgs e)
        {
            // The button state is only updated while the button is visible.
            if (SearchButton.Visibility == Visibility.Visible) {
                EnableSearchButton(_store.SearchManager.IsSearchEnabled);
            }
        }

        private void SearchOptionsApply_Click(object sender,
       										RoutedEventArgs e)
        {
            // Options are only applied while the options panel is open.
            if (SearchOptionsBorder.Visibility == Visibility.Visible) {
                ApplySearchOptions();
            }
        }

        private void SearchOptionsClose_Click(object sender,
        									RoutedEventArgs e)
        {
            if (SearchOptionsBorder.Visibility == Visibility.Visible) {
                SearchOptionsBorder.Visibility = Visibility.Collapsed;
            }
        }

        private void SearchOptionsLink_MouseUp(object sender,
        									MouseButtonEventArgs e)
        {
            Cursor = Cursors.Wait;

            try {
                // The search manager lays out the options grid the first time it is opened, while
                // the grid has no children; later opens only refresh the existing controls.
                if (SearchOptionsGrid.Children.Count == 0) {
                    _store.SearchManager.LayoutSearchOptionsGrid(
                                        SearchOptionsGrid);
                }
                else {
                    _store.SearchManager.RefreshSearchOptions();
                }

                // The panel toggles. When opening, it is placed just below the link: the link's
                // top-left corner in window coordinates plus the link's height, so a link at (120,
                // 40) that is 16 high puts the panel at (120, 56).
                if (SearchOptionsBorder.Visibility != Visibility.Visible) {
                    Point locationFromScreen = SearchOptionsLink.TranslatePoint(new Point(0, 0), this);
                    SearchOptionsBorder.SetValue(Canvas.LeftProperty, locationFromScreen.X);
                    SearchOptionsBorder.SetValue(Canvas.TopProperty, locationFromScreen.Y + SearchOptionsLink.ActualHeight);
                    SearchOptionsBorder.Visibility = Visibility.Visible;
                }
                else {
                    SearchOptionsBorder.Visibility = Visibility.Collapsed;
                }
            }
            finally {
                Cursor = Cursors.Arrow;
            }
        }

        private void SelectClientControl_Cancel(object sender, RoutedEventArgs e)
        {
            this.ShowHideSelectClientControl(false);
        }

        private void SelectClientControl_Selected(object sender, RoutedEventArgs e)
        {
            try {
                // The selector is hidden before the item is added, so the overlay is gone even if
                // AddItemToCart throws; the cart panel is re-enabled in finally.
                this.ShowHideSelectClientControl(false);
                _store.AddItemToCart(SelectClientControl.Item);
            }
            catch (Exception exc) {
                MessageBox.Show(exc.Message,
							LanguageBundle.GetString("Application.OneByOne"),
							MessageBoxButton.OK,
							MessageBoxImage.Warning);
            }
            finally {
                EnableDisable(true);
            }
        }

        private void ShowHideSelectClientControl(bool show)
        {
            // Showing disables the cart panel and focuses the selector so that the Return and
            // Escape handling in OnPreviewKeyDown applies.
            if (show) {
                EnableDisable(false);
                SelectClientControl.Visibility = Visibility.Visible;
                SelectClientControl.Focus();
            }
            else {
                try {
                    // Hiding uses Hidden rather than Collapsed, so the control keeps its layout
                    // space; the cart panel is re-enabled even if this throws.
                    SelectClientControl.Visibility = Visibility.Hidden;
                }
                catch (Exception exc) {
                    MessageBox.Show(exc.Message,
									LanguageBundle.GetString("Application.OneByOne"),
									MessageBoxButton.OK,
									MessageBoxImage.Warning);
                }
                finally {
                    EnableDisable(true);
                }
            }
        }

        private void Store_AddingRecordToCart(object sender,
          									AddingRecordToCartEventArgs e)
        {
            try {
                // Raised by the store while adding a record: the item and its CrmRecords are
                // loaded into the selector and shown, and SelectClientControl_Selected adds the
                // chosen item to the cart.
                SelectClientControl.SetSource(e.Item, e.CrmRecords);
                ShowHideSelectClientControl(true);
            }
            catch (Exception exc) {
                Cursor = Cursors.Arrow;

                _log.Error("Store_ShoppingCartChanged", exc);

                MessageBox.Show(exc.Message,
							LanguageBundle.GetString("Application.OneByOne"),
							MessageBoxButton.OK,
							MessageBoxImage.Warning);
            }
        }

        private void Store_CartChanged(object sender,
       									CartChangedEventArgs e)
        {
            try {
                // Only company records are mirrored in the cart list; person records change
                // nothing here, but UpdateCart still runs.
                if (e.BipRecord.Type == TableType.Company) {
                    if (e.Change == CartChange.Added) {
                        ShoppingCartList.Items.Add(
                            new CompanyCartItem(this._store, e.BipRecord));
                    }

                    if (e.Change == CartChange.Removed) {
                        foreach (var item in ShoppingCartList.Items) {
                            var cartItem = item as CompanyCartItem;
                            if (cartItem != null) {
                                // The first item whose record Id matches is removed. The break
                                // right after Remove is needed because changing the ItemCollection
                                // during foreach would throw on the next iteration.
                                if (cartItem.BipRecord.Id == e.BipRecord.Id) {
                                    ShoppingCartList.Items.Remove(item);
                                    break;
                                }
                            }
                        }
                    }
                }

                UpdateCart();
            }
            catch (Exception exc) {
                Cursor = Cursors.Arrow;

                _log.Error("Store_ShoppingCartChanged", exc);

                MessageBox.Show(exc.Message,
							LanguageBundle.GetString("Application.OneByOne"),
							MessageBoxButton.OK,
							MessageBoxImage.Warning);
            }
        }

        private void Store_CartProcessed(object sender, EventArgs e)
        {
            try {
                // After the store processes the cart the list is emptied and UpdateCart sets
                // Finish and the information text from the store's current count; errors here are
                // only logged.
                ShoppingCartList.Items.Clear();

                UpdateCart();
            }
            catch (Exception exc) {
                _log.Error("Store_ShoppingCartProcessed", exc);
            }
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            try {
                // Stopping the timer and setting it to null first makes the tick one-shot, even if
                // the work below throws.
                _timer.Stop();
                _timer = null;

                // In Current mode the search button is enabled as the options allow, the system
                // panel is hidden when a BipId is set, and a search runs at once; in every other
                // mode only the initial focus is set.
                if (_store.SearchManager.Mode == SearchMode.Current) {
                    EnableSearchButton(_store.SearchManager.IsSearchEnabled);

                    if (!(string.IsNullOrEmpty(_store.SearchManager.BipId))) {
                        SearchSystemPanel.Visibility = Visibility.Collapsed;
                    }

                    Threading.WaitForPriority(DispatcherPriority.Background);
                    Search();

                    if (SearchResultList.Items.Count == 0) {
                        if (_store.SearchManager.Mode != SearchMode.Current)
                            return;

                        // With no hits, the message and button texts are chosen by whether a BipId
                        // is set, matching what SearchCurrentNoResultsMessage_ButtonClick does
                        // when the button is clicked.
                        if (string.IsNullOrEmpty(_store.SearchManager.BipId)) {
                            SearchCurrentNoResultsMessage.ButtonText =
                                LanguageBundle.GetString(
                                "SearchDialog.WarningClose");

                            SearchCurrentNoResultsMessage.MessageText =
                                LanguageBundle.GetString(
                                    "SearchDialog.WarningText");
                        }
                        else {
                            SearchCurrentNoResultsMessage.ButtonText =
                                LanguageBundle.GetString(
                                "SearchDialog.WarningCloseAndExit");

                            SearchCurrentNoResultsMessage.MessageText =
                                LanguageBundle.GetString(
                                    "SearchDialog.WarningTextExit");
                        }

                        Cursor = Cursors.Arrow;

                        SearchCurrentNoResultsMessage.Visibility =
                            Visibility.Visible;
                    }
                    else {
                        Mouse.OverrideCursor = Cursors.Wait;

                        try {
                            // With hits, SearchForCompanies is called again and its result passed
                            // to AutoAddItemsToCart, which acts only when exactly one record comes
                            // back.
                            var result = _store.SearchForCompanies();

                            AutoAddItemsToCart(result);
                        }
                        finally {
                            Mouse.OverrideCursor = Cursors.Arrow;
                        }
                    }
                }
                else {
                    _store.SearchManager.SetInitialFocus();
                }
            }
            catch (Exception exc) {
                MessageBox.Show(exc.Message,
							_store.Dispatcher.Client.ClientName,
							MessageBoxButton.OK,
							MessageBoxImage.Warning);
            }
            finally {
                // When Client.SetCursor returns false, the dialog's own cursor is set to the arrow
                // instead.
                if (!_store.Dispatcher.Client.SetCursor(Cursors.Arrow)) {
                    Cursor = Cursors.Arrow;
                }
            }
        }

        private void UpdateCart()
        {
            // Finish is enabled only with at least one cart item; an empty cart shows the
            // information panel instead. The Background wait then lets the change render.
            if (_store.CartItemCount > 0) {
                ShoppingCartInformation.Visibility = Visibility.Collapsed;
                FinishButton.IsEnabled = true;
            }
            else {
                FinishButton.IsEnabled = false;
                ShoppingCartInformation.Visibility = Visibility.Visible;
            }

            Threading.WaitForPriority(DispatcherPriority.Background);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Save the window size.
            try {
                // Any exception while saving is swallowed, so it cannot stop the window from
                // closing.
                var dialogUtility = new DialogUtility(this);
                dialogUtility.SaveSizeAndPosition();
            }
            catch { }
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // The timer delays the tick by 200 ms after the content first renders, so the
            // automatic search in Timer_Tick starts once the dialog is on screen.
            _timer = new DispatcherTimer();
            _timer.Tick += new EventHandler(Timer_Tick);
            _timer.Interval = new TimeSpan(0, 0, 0, 0, 200); //200 ms
            _timer.Start();
        }

        /// <summary>
        /// Sets localized texts to the controls.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try {
                // A failed theme merge is only logged at debug level, and the dialog keeps its
                // default resources.
                Resources.MergedDictionaries.Add(Utility.Core.Themes.GetThemeDictionary());
            }
            catch (Exception ex) {
                _log.Debug(ex.Message);
            }

            try {
                // Errors while setting texts are logged and do not stop the event wiring in the
                // next block.
                Title = _store.Dispatcher.Client.SourceApplicationName;

                SearchResultText.Text =
                    LanguageBundle.GetString("SearchDialog.SearchResultHeader");
                ShoppingCartText.Text =
                    LanguageBundle.GetString("SearchDialog.ShoppingCartHeader");

                HeaderTextLabel.Text = _store.StoreCaption;
                HeaderDescriptionLabel.Text = _store.StoreDescription;

                SearchOptionsLink.Text =
                    LanguageBundle.GetString(
                    "SearchDialog.SearchOptions");

                _store.SearchManager.LayoutSearchBoxGrid(SearchBoxGrid);

                SearchButton.Text = LanguageBundle.GetString("SearchDialog.SearchButton");

                SearchResultInformation.Text =
                    LanguageBundle.GetString(
                    "SearchDialog.SearchResultInformation");

                ShoppingCartInformation.Text = "";

                CloseButton.Content =
                    LanguageBundle.GetString("SearchDialog.CloseButton");
                FinishButton.Content =
                    LanguageBundle.GetString("SearchDialog.FinishButton");

                SearchOptionsApplyButton.Content =
                    LanguageBundle.GetString(
                                "SearchDialog.ApplyButton");
                SearchOptionsCloseButton.Content =
                    LanguageBundle.GetString(
                                "SearchDialog.CloseButton");

                DatabaseTipText.Text = LanguageBundle.GetString("SearchDialog.DBMoreInfoText") + " ";
                DatabaseTipTextTail.Text = LanguageBundle.GetString("SearchDialog.DBMoreInfoTextTail");
                DatabaseTipHyperLink.Inlines.Clear();
                DatabaseTipHyperLink.Inlines.Add(LanguageBundle.GetString("SearchDialog.DBMoreInfoURLText"));
                // The link target depends on the language file: sv gets one address, while en-us
                // and every other language share the English address.
                if (string.Equals(LanguageBundle.LanguageFile.Language, "sv"))
                {
                    DatabaseTipHyperLink.NavigateUri = new Uri("http://www.par.se");
                }
                else if (string.Equals(LanguageBundle.LanguageFile.Language, "en-us"))
                {
                    DatabaseTipHyperLink.NavigateUri = new Uri("http://www.par.se/english");
                }
                else
                {
                    DatabaseTipHyperLink.NavigateUri = new Uri("http://www.par.se/english");
                }
                // The database tip panel is hidden after its texts are set.
                DatabaseTipPanel.Visibility = Visibility.Hidden;

            }
            catch (Exception exc) {
                _log.Error("SearchDialog.Localize", exc);
            }

            try {
                // Finish starts disabled until a cart change calls UpdateCart, and search stays
                // disabled until Timer_Tick or an IsSearchEnabledChanged event enables it.
                SelectClientControl.Dispatcher = this._store.Dispatcher;

                FinishButton.Visibility = Visibility.Visible;

                FinishButton.IsEnabled = false;

                EnableSearchButton(false);

                // The store events keep the cart list, the Finish button and the client selector
                // in step with the store's cart.
                _store.CartChanged += new CartChangedEventHandler(Store_CartChanged);
                _store.CartProcessed += new EventHandler(Store_CartProcessed);
                _store.AddingRecordToCart += new AddingRecordToCartEventHandler(Store_AddingRecordToCart);

                // The options link is removed from layout when the search manager has no options
                // to offer.
                if (!_store.SearchManager.IsSearchOptionsSupported) {
                    SearchOptionsLink.Visibility = Visibility.Collapsed;
                }

                // These handlers let the search manager update the search button, start a search
                // and drop a stale result.
                _store.SearchManager.IsSearchEnabledChanged += new EventHandler(SearchManager_IsSearchEnabledChanged);
                _store.SearchManager.InvokeSearch += new EventHandler(SearchManager_InvokeSearch);
                _store.SearchManager.InvalidateSearch += new EventHandler(SearchManager_InvalidateSearch);
            }
            catch (Exception exc) {
                if (!_store.Dispatcher.Client.SetCursor(Cursors.Arrow)) {
                    Cursor = Cursors.Arrow;
                }

                MessageBox.Show(exc.Message,
							LanguageBundle.GetString("Application.OneByOne"),
							MessageBoxButton.OK,
							MessageBoxImage.Warning);
            }
        }

        private void HyperlinkRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Opens the link's absolute URI by starting a process with it, and marks the event
            // handled so the Hyperlink does not navigate itself.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
    }
}
