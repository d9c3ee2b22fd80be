/*
 * Lets the user pick which client-side record should be linked to a cart item. SetSource fills the
 * list with one ClientItem per CRM record and, depending on the duplicates setting and the first
 * record's BipId, adds one further entry built from the item's table type. It also picks a
 * localized header from the type, the record count and the BipId. Double-click, the Select button
 * or InvokeReturn store the chosen record in the cart item and raise the bubbling Selected event,
 * and the Cancel button raises Cancel. Dispatcher must be assigned before SetSource, which reads
 * it for the entries, the duplicates flag and the application name in the headers.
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
	/// Interaction logic for SelectClientControl.xaml
	/// </summary>
	internal partial class SelectClientControl : UserControl
	{
        /// <summary>
        /// Records failures from double-click handling and from SetSource; those errors are never
        /// shown to the user.
        /// </summary>
        private static readonly log4net.ILog _log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Bubbling, so a container can handle Cancel and Selected on an ancestor without holding a
        /// reference to this control.
        /// </summary>
        public static readonly RoutedEvent CancelEvent = EventManager.RegisterRoutedEvent("Cancel", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SelectClientControl));

		public static readonly DependencyProperty CancelTextProperty = DependencyProperty.Register("CancelText", typeof(string), typeof(SelectClientControl));

		public static readonly DependencyProperty HeaderTextProperty = DependencyProperty.Register("HeaderText", typeof(string), typeof(SelectClientControl));

		public static readonly RoutedEvent SelectedEvent = EventManager.RegisterRoutedEvent("Selected", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SelectClientControl));

		public static readonly DependencyProperty SelectTextProperty = DependencyProperty.Register("SelectText", typeof(string), typeof(SelectClientControl));

		/// <summary>
		/// The records last passed to SetSource; each call replaces them.
		/// </summary>
		private XmlRecords<CrmXmlRecord> _crmRecords;

		private ISearchDispatcher _dispatcher;

		/// <summary>
		/// Cart item the chosen record is written into; set by SetSource and exposed through Item
		/// for Selected handlers.
		/// </summary>
		private CartItem _item;

		public SelectClientControl()
		{
			InitializeComponent();
			this.DataContext = this;
		}
		
		public event RoutedEventHandler Cancel
		{
			add { this.AddHandler(SelectClientControl.CancelEvent, value); }
			remove { this.RemoveHandler(SelectClientControl.CancelEvent, value); }
		}
		
		public event RoutedEventHandler Selected
		{
			add { this.AddHandler(SelectClientControl.SelectedEvent, value); }
			remove { this.RemoveHandler(SelectClientControl.SelectedEvent, value); }
		}
		
		public string CancelText
		{
			get
			{
				return (string)GetValue(SelectClientControl.CancelTextProperty);
			}
			
			set
			{
				SetValue(SelectClientControl.CancelTextProperty, value);
			}
		}
		
		public string HeaderText
		{
			get
			{
				return (string)GetValue(SelectClientControl.HeaderTextProperty);
			}
			
			set
			{
				SetValue(SelectClientControl.HeaderTextProperty, value);
			}
		}
		
		public string SelectText
		{
			get
			{
				return (string)GetValue(SelectClientControl.SelectTextProperty);
			}
			
			set
			{
				SetValue(SelectClientControl.SelectTextProperty, value);
			}
		}
		
		/// <summary>
		/// Write-only; holds the search dispatcher that SetSource uses for entries, the duplicates
		/// setting and header text.
		/// </summary>
		public ISearchDispatcher Dispatcher
		{
			set
			{
				this._dispatcher = value;
			}
		}
		
		public CartItem Item
		{
			get
			{
				return _item;
			}
		}
		

        /// <summary>
        /// Only raises Cancel; the list, the selection and the cart item are left as they are.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.RaiseEvent(new RoutedEventArgs(SelectClientControl.CancelEvent));
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.CancelText = LanguageBundle.GetString("SelectClientControl.CancelText");
            this.SelectText = LanguageBundle.GetString("SelectClientControl.SelectText");
        }

        /// <summary>
        /// Acts only when the item under the mouse is also the selected one, so a double-click on
        /// blank list space does nothing.
        /// </summary>
        private void ClientRecordList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                foreach (Object item in this.ClientRecordList.Items)
                {
                    ClientItem clientItem = item as ClientItem;
                    if ((clientItem != null) && (clientItem.IsMouseOver) && (clientItem.IsSelected))
                    {
                        this.SelectAndClose();
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures here are logged at Debug level only, with no message to the user.
                _log.Debug("SelectClientControl.ClientRecordList_MouseDoubleClick", ex);
            }
        }

        private void ClientRecordList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Keeps Select enabled exactly while an entry is selected; SetSource disables it again
            // after rebuilding the list.
            this.SelectButton.IsEnabled = (this.ClientRecordList.SelectedItem != null);
        }

        /// <summary>
        /// Lets a host run the same selection as the Select button; it does nothing when no entry
        /// is selected.
        /// </summary>
        public void InvokeReturn()
        {
            if (this.ClientRecordList.SelectedItem != null)
            {
                this.SelectAndClose();
            }
        }

        /// <summary>
        /// Writes the chosen record into the cart item and raises Selected; the host reads the
        /// result from Item.
        /// </summary>
        private void SelectAndClose()
        {
            this.Cursor = Cursors.Wait;
            try
            {
                CrmXmlRecord selectedRecord = null;
                if (this.ClientRecordList.SelectedItem is ClientItem)
                {
                    selectedRecord = (this.ClientRecordList.SelectedItem as ClientItem).Record;
                }
                // An entry without a record, or a record with an empty Id, leaves CrmRecord
                // unchanged, yet Selected is still raised below, so handlers must not assume a new
                // record was assigned.
                if ((selectedRecord != null) && (!String.IsNullOrEmpty(selectedRecord.Id)))
                {
                    this._item.CrmRecord = selectedRecord;
                }
                this.RaiseEvent(new RoutedEventArgs(SelectClientControl.SelectedEvent));
            }
            catch (Exception ex)
            {
                // Restored before the message box; the line after the try block resets it again on
                // both paths.
                this.Cursor = Cursors.Arrow;
                MessageBox.Show(ex.Message, LanguageBundle.GetString("Application.OneByOne"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            this.Cursor = Cursors.Arrow;
        }

        private void SelectButton_Click(object sender, RoutedEventArgs e)
        {
            this.SelectAndClose();
        }

        /// <summary>
        /// Must be called after Dispatcher is set. It clears and rebuilds the list, then leaves
        /// nothing selected, Select disabled and the list focused.
        /// </summary>
        public void SetSource(CartItem item, XmlRecords<CrmXmlRecord> crmRecords)
        {
            try
            {
                this.ClientRecordList.Items.Clear();
                this._item = item;
                this._crmRecords = crmRecords;
                // A null collection counts as zero records.
                int recordCount = (this._crmRecords != null ? this._crmRecords.Count : 0);
                // Only the first record's BipId is checked, and the result stands for the whole
                // set.
                bool hasBipid = (recordCount > 0 ? !String.IsNullOrEmpty(this._crmRecords[0].BipId) : false);
                if (recordCount > 0)
                {
                    foreach (CrmXmlRecord crmRecord in this._crmRecords)
                    {
                        this.ClientRecordList.Items.Add(new ClientItem(this._dispatcher, crmRecord));
                    }
                }
                // The extra entry is added when duplicates are allowed, when there are no records,
                // or when the first record has no BipId. Example: with AllowDuplicates false and
                // three Person records whose first has a BipId, this branch is skipped. The same
                // three records without a BipId get the PersonPluralSelect header plus the extra
                // entry.
                if (this._dispatcher.AllowDuplicates || recordCount == 0 || !hasBipid)
                {
                    switch (this._item.Type)
                    {
                        case TableType.Company:
                            // More than one record picks a plural text whose count is formatted
                            // with group separators, so 1234 becomes "1,234" under an English
                            // culture; zero or one record picks a singular text that takes no
                            // count.
                            if (recordCount > 1)
                            {
                                if (hasBipid)
                                {
                                    this.HeaderText = LanguageBundle.GetString("SelectClientControl.CompanyBipidPluralSelect",
                                        this._dispatcher.Client.ClientApplicationName, String.Format("{0:#,0}", recordCount));
                                }
                                else
                                {
                                    this.HeaderText = LanguageBundle.GetString("SelectClientControl.CompanyPluralSelect",
                                        this._dispatcher.Client.ClientApplicationName, String.Format("{0:#,0}", recordCount));
                                }
                            }
                            else
                            {
                                if (hasBipid)
                                {
                                    this.HeaderText = LanguageBundle.GetString("SelectClientControl.CompanyBipidSingularSelect", this._dispatcher.Client.ClientApplicationName);
                                }
                                else
                                {
                                    this.HeaderText = LanguageBundle.GetString("SelectClientControl.CompanySingularSelect", this._dispatcher.Client.ClientApplicationName);
                                }
                            }
                            break;
                        case TableType.Person:
                            if (recordCount > 1)
                            {
                                if (hasBipid)
                                {
                                    this.HeaderText = LanguageBundle.GetString("SelectClientControl.PersonBipidPluralSelect",
                                        this._dispatcher.Client.ClientApplicationName, String.Format("{0:#,0}", recordCount));
                                }
                                else
                                {
                                    this.HeaderText = LanguageBundle.GetString("SelectClientControl.PersonPluralSelect",
                                        this._dispatcher.Client.ClientApplicationName, String.Format("{0:#,0}", recordCount));
                                }
                            }
                            else
                            {
                                if (hasBipid)
                                {
                                    this.HeaderText = LanguageBundle.GetString("SelectClientControl.PersonBipidSingularSelect", this._dispatcher.Client.ClientApplicationName);
                                }
                                else
                                {
                                    this.HeaderText = LanguageBundle.GetString("SelectClientControl.PersonSingularSelect", this._dispatcher.Client.ClientApplicationName);
                                }
                            }
                            break;
                        // Table types other than Company and Person keep the HeaderText left by an
                        // earlier call.
                        default:
                            break;
                    }
                    // Appended after the record entries, so it is always the last entry in the
                    // list.
                    this.ClientRecordList.Items.Add(new ClientItem(this._dispatcher, this._item.Type));
                }
                else if (recordCount > 0)
                {
                    // Reached only when duplicates are not allowed and the first record has a
                    // BipId, so no extra entry is added and the user can choose only among the
                    // listed records.
                    switch (this._item.Type)
                    {
                        case TableType.Company:
                            if (recordCount > 1)
                            {
                                this.HeaderText = LanguageBundle.GetString("SelectClientControl.CompanyBipidPlural",
                                    this._dispatcher.Client.ClientApplicationName, String.Format("{0:#,0}", recordCount));
                            }
                            else if (hasBipid)
                            {
                                this.HeaderText = LanguageBundle.GetString("SelectClientControl.CompanyBipidSingular", this._dispatcher.Client.ClientApplicationName);
                            }
                            break;
                        case TableType.Person:
                            if (recordCount > 1)
                            {
                                this.HeaderText = LanguageBundle.GetString("SelectClientControl.PersonBipidPlural",
                                    this._dispatcher.Client.ClientApplicationName, String.Format("{0:#,0}", recordCount));
                            }
                            else
                            {
                                this.HeaderText = LanguageBundle.GetString("SelectClientControl.PersonBipidSingular", this._dispatcher.Client.ClientApplicationName);
                            }
                            break;
                        default:
                            break;
                    }
                }
                this.ClientRecordList.UnselectAll();
                this.SelectButton.IsEnabled = false;
                this.ClientRecordList.Focus();
            }
            catch (Exception ex)
            {
                // The error is only logged; the list may be left partly filled, and the unselect,
                // disable and focus steps are skipped.
                _log.Error("SelectClientControl.SetSource", ex);
            }
        }
	}
}
