/*
 * A settings page that lets the user choose an import folder and an optional import-history folder
 * for the client's ParConfig. On Loaded it copies both paths from the config into text boxes, the
 * browse buttons let a folder dialog replace either box's text, and Apply checks the boxes and
 * writes them back to the config. The config is reached through the shared _client field, so the
 * page only reflects and changes whatever config object the client holds.
 */
using Nordalix.Satsuma.Client;
using Nordalix.Satsuma.Gui;
using Nordalix.Satsuma.Utility.Core;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using MessageBox = System.Windows.MessageBox;

namespace Nordalix.Satsuma.Par.Configuration
{
    ///<summary>
    /// Interaction logic for ImportOptionsControl.xaml
    ///</summary>
    public partial class ImportOptionsControl : System.Windows.Controls.UserControl, IConfigurationPage
    {
        /// <summary>
        /// The page has no use without a client, so a null client is rejected at construction with
        /// a plain Exception, after InitializeComponent has run.
        /// </summary>
        public ImportOptionsControl(IClient client)
        {
            InitializeComponent();

            if(client == null)
            {
                throw new Exception("The parameter [client] cannot be null.");
            }

            _client = client;
        }

        public string ApplicationName
        {
            get
            {
                return _client == null ? string.Empty : _client.ClientName;
            }
        }

        public string PageName
        {
            get
            {
                return LanguageBundle.GetString("ImportOptionsControl.PageName");
            }
        }

        /// <summary>
        /// Checks run import folder first, then history folder, and the first failure focuses its
        /// box and throws a localized message. The config is written only after every check passes,
        /// so a failed Apply leaves both stored paths unchanged.
        /// </summary>
        public void Apply()
        {

            var importFolderValue = ImportFolderValue.Text;
            var historyFolderValue = HistoryFolderValue.Text;

            if(string.IsNullOrEmpty(importFolderValue))
            {
                ImportFolderValue.Focus();
                throw new Exception(LanguageBundle.GetString("ImportOptionsControl.ImportFolderEmpty"));
            }

            if(!Directory.Exists(importFolderValue))
            {
                ImportFolderValue.Focus();
                throw new Exception(LanguageBundle.GetString("ImportOptionsControl.ImportFolderExist"));
            }

            // The history folder is optional: an empty box passes, but any non-empty path must
            // name an existing directory, so a path to a missing folder throws.
            if(!string.IsNullOrEmpty(historyFolderValue) && !Directory.Exists(historyFolderValue))
            {
                HistoryFolderValue.Focus();
                throw new Exception(LanguageBundle.GetString("ImportOptionsControl.HistoryFolderExist"));
            }

            (_client.Config as ParConfig).ImportFolder = importFolderValue;
            (_client.Config as ParConfig).ImportHistoryFolder = historyFolderValue;
        }

        private void HistoryFolderButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The dialog opens at the path already in the box; if it is cancelled, the box
                // keeps its text.
                var folderPath = new FolderBrowserDialog
                {
                    Description = LanguageBundle.GetString("ImportOptionsControl.BrowseHistoryFolder"),
                    SelectedPath = HistoryFolderValue.Text
                };

                if(folderPath.ShowDialog() == DialogResult.OK)
                {
                    HistoryFolderValue.Text = folderPath.SelectedPath;
                }
            }
            catch(Exception ex)
            {
                // Failures are shown as a warning box rather than escaping the click handler.
                MessageBox.Show(
                    ex.Message,
                    LanguageBundle.GetString("Application.Import"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
            }
        }

        private void ImportFolderButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same flow as the history button, but for the required import folder.
                var folderPath = new FolderBrowserDialog
                {
                    Description = LanguageBundle.GetString("ImportOptionsControl.BrowseImportFolder"),
                    SelectedPath = ImportFolderValue.Text
                };

                if(folderPath.ShowDialog() == DialogResult.OK)
                {
                    ImportFolderValue.Text = folderPath.SelectedPath;
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(
                    ex.Message,
                    LanguageBundle.GetString("Application.Import"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Labels are localized here, and the boxes are filled from the config, so an Apply with no
        /// edits writes the loaded values back.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ImportFolderText.Text = LanguageBundle.GetString("ImportOptionsControl.ImportFolderText");
            HistoryFolderText.Text = LanguageBundle.GetString("ImportOptionsControl.HistoryFolderText");
            
            ImportFolderValue.Text = (_client.Config as ParConfig).ImportFolder;
            HistoryFolderValue.Text = (_client.Config as ParConfig).ImportHistoryFolder;
        }

        /// <summary>
        /// Assigned once in the constructor and shared by Loaded, Apply and ApplicationName.
        /// </summary>
        private IClient _client;
    }
}
