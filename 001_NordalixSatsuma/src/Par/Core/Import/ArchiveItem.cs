/*
 * Shows one import-archive folder as a list entry whose bindable dependency properties describe
 * it. The constructor only stores the client and the folder; every displayed value is read when
 * the item's Loaded handler runs. That handler names the entry after a text file matching the
 * folder name and decides success from the parent folder's name. For failed imports it also reads
 * an error message from an optional Log.xml in the folder. DataContext is the item itself, so the
 * XAML bindings resolve against these properties.
 */
using log4net;
using Nordalix.Satsuma.Client;
using Nordalix.Satsuma.Utility;
using Nordalix.Satsuma.Utility.Core;
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;

namespace Nordalix.Satsuma.Par.Core.Import
{
    /// <summary>
    /// Interaction logic for ArchiveItem.xaml
    /// </summary>
    partial class ArchiveItem : ListBoxItem
    {
        /// <summary>
        /// Registered without metadata, so until Loaded sets them each property holds its type's
        /// default: false for Completed and null for the strings and the icon.
        /// </summary>
        protected static readonly DependencyProperty CompletedProperty = DependencyProperty.Register("Completed", typeof(bool), typeof(ArchiveItem));
        protected static readonly DependencyProperty DateProperty = DependencyProperty.Register("Date", typeof(string), typeof(ArchiveItem));
        protected static readonly DependencyProperty DateTitleProperty = DependencyProperty.Register("DateTitle", typeof(string), typeof(ArchiveItem));
        protected static readonly DependencyProperty FileIconProperty = DependencyProperty.Register("FileIcon", typeof(ImageSource), typeof(ArchiveItem));
        protected static readonly DependencyProperty FileNameProperty = DependencyProperty.Register("FileName", typeof(string), typeof(ArchiveItem));
        protected static readonly DependencyProperty FileSizeProperty = DependencyProperty.Register("FileSize", typeof(string), typeof(ArchiveItem));
        protected static readonly DependencyProperty FileSizeTitleProperty = DependencyProperty.Register("FileSizeTitle", typeof(string), typeof(ArchiveItem));
        public static readonly DependencyProperty StatusProperty = DependencyProperty.Register("Status", typeof(string), typeof(ArchiveItem));
        public static readonly DependencyProperty StatusTitleProperty = DependencyProperty.Register("StatusTitle", typeof(string), typeof(ArchiveItem));

        private IClient _client;
        
        /// <summary>
        /// The archive folder whose name, parent, creation time and contents feed every displayed
        /// value.
        /// </summary>
        private DirectoryInfo _folder;
        
        public ArchiveItem(IClient client, DirectoryInfo folder)
        {
            InitializeComponent();
            this.DataContext = this;
            this._client = client;
            this._folder = folder;
        }

        /// <summary>
        /// Whether the import is completed.
        /// </summary>
        public bool Completed
        {
            get { return (bool)this.GetValue(CompletedProperty); }
            set { this.SetValue(CompletedProperty, value); }
        }
        /// <summary>
        /// Date when the import was made.
        /// </summary>
        public string Date
        {
            get { return (string)this.GetValue(DateProperty); }
            set { this.SetValue(DateProperty, value); }
        }
        /// <summary>
        /// Title of the Date field.
        /// </summary>
        public string DateTitle
        {
            get { return (string)this.GetValue(DateTitleProperty); }
            set { this.SetValue(DateTitleProperty, value); }
        }
        /// <summary>
        /// Icon of the file that was importet.
        /// </summary>
        public ImageSource FileIcon
        {
            get { return this.GetValue(FileIconProperty) as ImageSource; }
            set { this.SetValue(FileIconProperty, value); }
        }
        /// <summary>
        /// Name of the file that was imported.
        /// </summary>
        public string FileName
        {
            get { return (string)this.GetValue(FileNameProperty); }
            set { this.SetValue(FileNameProperty, value); }
        }
        public string FileSize
        {
            get { return (string)this.GetValue(FileSizeProperty); }
            set { this.SetValue(FileSizeProperty, value); }
        }
        /// <summary>
        /// Title of the File size field.
        /// </summary>
        public string FileSizeTitle
        {
            get { return (string)this.GetValue(FileSizeTitleProperty); }
            set { this.SetValue(FileSizeTitleProperty, value); }
        }
        public string Status
        {
            get { return (string)this.GetValue(StatusProperty); }
            set { this.SetValue(StatusProperty, value); }
        }
        public string StatusTitle
        {
            get { return (string)this.GetValue(StatusTitleProperty); }
            set { this.SetValue(StatusTitleProperty, value); }
        }
        
        private string GetLogValue(XmlDocument log, string xpath)
        {
            XmlNode node = log.SelectSingleNode(xpath);
            if (node == null)
            {
                return String.Empty;
            }
            return node.Value;
        }
        
        /// <summary>
        /// Order matters here: Completed is computed before Status and before the log check, and
        /// both of them read it.
        /// </summary>
        private void ListBoxItem_Loaded(object sender, RoutedEventArgs e)
        {
            this.DateTitle = LanguageBundle.GetString("ArchiveItem.Date");
            this.StatusTitle = LanguageBundle.GetString("ArchiveItem.Status");
            
            // Searches the folder for a file named after the folder plus ".txt"; for a folder "X"
            // that is "X.txt" inside "X".
            FileInfo[] files = this._folder.GetFiles(this._folder.Name + ".txt");
            // Only a single match supplies the icon and file name; otherwise the folder name is
            // shown and FileIcon stays null.
            if (files.Length == 1)
            {
                this.FileIcon = Shell.GetFileIcon(files[0].FullName);
                this.FileName = files[0].Name;
            }
            else
            {
                this.FileName = this._folder.Name;
            }
            // The comparison ignores case, so a parent named "Completed" or "COMPLETED" marks the
            // import as completed, and any other parent name marks it failed.
            this.Completed = (String.Compare(this._folder.Parent.Name,
                "completed", true) == 0);
            // Formats the folder's local creation time with a 24-hour clock and zero padding, so
            // the strings sort in time order.
            this.Date = this._folder.CreationTime.ToString("yyyy-MM-dd HH:mm:ss");
            this.Status = this.Completed ? LanguageBundle.GetString("ArchiveItem.Completed") : LanguageBundle.GetString("ArchiveItem.Failed");
            
            XmlDocument log = null;
            if (File.Exists(Path.Combine(this._folder.FullName, "Log.xml")))
            {
                log = new XmlDocument();
                // With no resolver, external DTDs or entities referenced by the log are not
                // fetched while it loads.
                log.XmlResolver = null;
                log.Load(Path.Combine(this._folder.FullName, "Log.xml"));
            }
            
            // log stays null when Log.xml is absent, and FileSize then keeps its default. For a
            // failed import with a log, FileSize receives the error message text, or an empty
            // string when the log has no such attribute.
            if ((log != null) && (!this.Completed))
            {
                this.FileSize = GetLogValue(log, "/logs/error/@message");
            }
        }
    }
}
