/*
 * Fills the list with one wrapping text line per validation item, each prefixed by a localized
 * Error or Warning label. It counts errors along the way so the header can show errors and
 * warnings separately; for example, 5 items with 2 errors give 2 and 3. The window title is the
 * client's name.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Nordalix.Satsuma.Client;
using Nordalix.Satsuma.Utility.Core;

namespace Nordalix.Satsuma.Gui
{
    /// <summary>
    /// Lists the errors and warnings of a validation.
    /// </summary>
    public partial class ValidatorDialog : Window
    {
        private readonly IClient _client;

        public ValidatorDialog(IClient client, List<ValidationItem> items)
        {
            InitializeComponent();

            _client = client;

            int errors = 0;
            foreach (ValidationItem item in items)
            {
                if (item.IsError)
                    errors++;

                ItemsList.Items.Add(new TextBlock
                {
                    Text = string.Format("{0}: {1}", LanguageBundle.GetString(item.IsError ? "ValidatorDialog.Error" : "ValidatorDialog.Warning"), item.Message),
                    TextWrapping = TextWrapping.Wrap
                });
            }

            Title = client.ClientName;
            HeaderText.Text = LanguageBundle.GetString("ValidatorDialog.Header",
                errors.ToString(), (items.Count - errors).ToString());
            CloseButton.Content = LanguageBundle.GetString("ValidatorDialog.Close");
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // The client first gets the chance to set the arrow cursor once the content has
            // rendered. The window sets its own cursor only when that call returns false.
            if (!_client.SetCursor(Cursors.Arrow))
                Cursor = Cursors.Arrow;
        }
    }
}
