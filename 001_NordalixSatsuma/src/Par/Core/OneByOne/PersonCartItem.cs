using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

using log4net;

using Nordalix.Satsuma.Data;
using Nordalix.Satsuma.Search;
using Nordalix.Satsuma.Utility.Core;

namespace Nordalix.Satsuma.Par.Core.OneByOne
{
    /// <summary>
    /// PersonCartItem
    /// </summary>
    internal partial class PersonCartItem : ListBoxItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PersonCartItem"/> class.
        /// </summary>
        /// <param name="store">The carts.</param>
        /// <param name="bipRecord">The person's record.</param>
        public PersonCartItem(Store store, BipXmlRecord bipRecord)
        {
            InitializeComponent();
            DataContext = this;
            _bipRecord = bipRecord;
            _store = store;
        }

        /// <summary>
        /// Gets or sets the name of the person
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name
        {
            get => (string)GetValue(NameProperty);
            set => SetValue(NameProperty, value);
        }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>
        /// The title.
        /// </value>
        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        /// <summary>
        /// Gets the BIP record.
        /// </summary>
        /// <value>
        /// The BIP record.
        /// </value>
        public BipXmlRecord BipRecord { get => _bipRecord; }

        /// <summary>
        /// Handles the Click event of the UndoBuyButton control.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void UndoBuyButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _store.RemoveRecordFromCart(_bipRecord);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message,
                    LanguageBundle.GetString("Application.OneByOne"),
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Handles the Loaded event and sets the values.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Name = $"{_bipRecord.GetValue("field-4", String.Empty)} {_bipRecord.GetValue("field-5", String.Empty)}";
            Title = _bipRecord.GetValue("field-8", String.Empty);
        }

        /// <summary>
        /// Logger
        /// </summary>
        protected static readonly ILog _log = ClientLog.GetLog(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Person's name dependency property.
        /// </summary>
        public static readonly DependencyProperty NameProperty =
            DependencyProperty.Register("Name", typeof(String), typeof(PersonCartItem));

        /// <summary>
        /// Person's title dependency property.
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(String), typeof(PersonCartItem));

        /// <summary>
        /// The entry.
        /// </summary>
        private BipXmlRecord _bipRecord;

        /// <summary>
        /// The store.
        /// </summary>
        private readonly Store _store;
    }
}
