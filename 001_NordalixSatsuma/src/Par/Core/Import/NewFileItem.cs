/*
 * A selectable list row for one file found in the import folder, built around the FileInfo passed
 * at construction. When the row loads, it fills its display properties from the file and from
 * language texts, then marks itself checked. Clicking the row toggles the check. WorkFileControl
 * copies these same display properties into its header when import of this file begins, so they
 * are empty there if the row never loaded.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Nordalix.Satsuma.Utility.Core;
using Nordalix.Satsuma.Utility;
using System.Windows.Media;
using log4net;

namespace Nordalix.Satsuma.Par.Core.Import
{
	/// <summary>
	/// User control NewFileItem.
	/// </summary>
	internal partial class NewFileItem : ListBoxItem
	{
		/// <summary>
		/// Check property dependency.
		/// </summary>
		public static readonly DependencyProperty IsCheckedProperty =
			DependencyProperty.Register(
				"IsChecked", typeof(bool), typeof(NewFileItem));

		/// <summary>
		/// New file date created dependency property.
		/// </summary>
		protected static readonly DependencyProperty DateCreatedProperty =
			DependencyProperty.Register(
				"DateCreated", typeof(string), typeof(NewFileItem));

		/// <summary>
		/// New file date created title dependency property.
		/// </summary>
		protected static readonly DependencyProperty DateCreatedTitleProperty =
			DependencyProperty.Register(
				"DateCreatedTitle", typeof(string), typeof(NewFileItem));

		/// <summary>
		/// New file date modified dependency property.
		/// </summary>
		protected static readonly DependencyProperty DateModifiedProperty =
			DependencyProperty.Register(
				"DateModified", typeof(string), typeof(NewFileItem));

		/// <summary>
		/// New file date modified title dependency property.
		/// </summary>
		protected static readonly DependencyProperty DateModifiedTitleProperty =
			DependencyProperty.Register(
				"DateModifiedTitle", typeof(string), typeof(NewFileItem));

		/// <summary>
		/// New file icon image dependency property.
		/// </summary>
		protected static readonly DependencyProperty FileIconProperty =
			DependencyProperty.Register(
				"FileIcon", typeof(ImageSource), typeof(NewFileItem));

		/// <summary>
		/// New file name dependency property.
		/// </summary>
		protected static readonly DependencyProperty FileNameProperty =
			DependencyProperty.Register(
				"FileName", typeof(string), typeof(NewFileItem));

		/// <summary>
		/// New file size dependency property.
		/// </summary>
		protected static readonly DependencyProperty FileSizeProperty =
			DependencyProperty.Register(
				"FileSize", typeof(string), typeof(NewFileItem));

		/// <summary>
		/// New file size title dependency property.
		/// </summary>
		protected static readonly DependencyProperty FileSizeTitleProperty =
			DependencyProperty.Register(
				"FileSizeTitle", typeof(string), typeof(NewFileItem));

		/// <summary>
		/// Constructor that must be explicitly given a FileInfo object.
		/// </summary>
		public NewFileItem(FileInfo file)
		{
			// InitializeComponent runs first so the XAML bindings exist. DataContext = this then
			// makes them resolve against this item's own dependency properties.
			InitializeComponent();

			DataContext = this;
			// The file is fixed for the item's lifetime, since File has no setter.
			_file = file;
		}

		/// <summary>
		/// Mouse left button control handler method.
		/// </summary>
		protected override void OnMouseLeftButtonUp(System.Windows.Input.MouseButtonEventArgs e)
		{
			// Toggles on any left-button release over the row; the check box shows the change
			// through its TwoWay binding to IsChecked.
			this.IsChecked = !this.IsChecked;

			base.OnMouseLeftButtonUp(e);
		}

		/// <summary>
		/// The file that this user control represents.
		/// </summary>
		public FileInfo File
		{
			get
			{
				// The same FileInfo instance is what ImportWorker hands to LoadFile for this item.
				return _file;
			}
		}

		/// <summary>
		/// All formatted file information.
		/// </summary>
        public string DateCreated
        {
            get
            {
                return (string)GetValue(DateCreatedProperty);
            }

            set
            {
                SetValue(DateCreatedProperty, value);
            }
        }

		/// <summary>
		/// All formatted file information.
		/// </summary>
        public string DateCreatedTitle
		{
            get
            {
                return (string)GetValue(DateCreatedTitleProperty);
            }

            set
            {
                SetValue(DateCreatedTitleProperty, value);
            }
		}

		/// <summary>
		/// All formatted file information.
		/// </summary>
        public string DateModified
		{
            get
            {
                return (string)GetValue(DateModifiedProperty);
            }

            set
            {
                SetValue(DateModifiedProperty, value);
            }
		}

		/// <summary>
		/// All formatted file information.
		/// </summary>
        public string DateModifiedTitle
		{
            get
            {
                return (string)GetValue(DateModifiedTitleProperty);
            }

            set
            {
                SetValue(DateModifiedTitleProperty, value);
            }
		}

		/// <summary>
		/// All formatted file information.
		/// </summary>
        public ImageSource FileIcon
		{
            get
            {
                return GetValue(FileIconProperty) as ImageSource;
            }

            set
            {
                SetValue(FileIconProperty, value);
            }
		}

		/// <summary>
		/// All formatted file information.
		/// </summary>
        public string FileName
		{
            get
            {
                return (string)GetValue(FileNameProperty);
            }

            set
            {
                SetValue(FileNameProperty, value);
            }
		}

		/// <summary>
		/// All formatted file information.
		/// </summary>
        public string FileSize
		{
            get
            {
                return (string)GetValue(FileSizeProperty);
            }

            set
            {
                SetValue(FileSizeProperty, value);
            }
		}

		/// <summary>
		/// All formatted file information.
		/// </summary>
        public string FileSizeTitle
		{
            get
            {
                return (string)GetValue(FileSizeTitleProperty);
            }

            set
            {
                SetValue(FileSizeTitleProperty, value);
            }
		}

		/// <summary>
		/// Set if the item is checked.
		/// </summary>
		public bool IsChecked
		{
			get
			{
                // Before Loaded runs, GetValue returns the registered default of false, so the
                // unboxing cast always receives a bool.
                return (bool)GetValue(IsCheckedProperty);
			}
			set
			{
                SetValue(IsCheckedProperty, value);
			}
		}

		/// <summary>
		/// Loaded can fire again when the item re-enters the visual tree. Each time, the values are
		/// re-read from the FileInfo and IsChecked is set back to true.
		/// </summary>
		private void ListBoxItem_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			FileIcon = Shell.GetFileIcon(_file.FullName);
			FileName = _file.Name;
			// Times are local and 24-hour, in year-month-day order.
			DateCreated = _file.CreationTime.ToString("yyyy-MM-dd HH:mm:ss");
			DateModified = _file.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss");
			// Integer division by 1000 rounds down. 1,999 bytes shows as 1 KB, 999 bytes as 0 KB,
			// and 2,500,000 bytes as 2,500 KB with the current culture's group separator.
			FileSize = string.Format("{0:#,0} KB", _file.Length / 1000);
			IsChecked = true;

			// Titles come from the language bundle and are kept apart from the values so
			// WorkFileControl can copy each title and value pair.
			DateCreatedTitle = LanguageBundle.GetString("NewFileItem.DateCreated");
			DateModifiedTitle = LanguageBundle.GetString("NewFileItem.DateModified");
			FileSizeTitle = LanguageBundle.GetString("NewFileItem.FileSize");
		}

		// Member variables.
		private FileInfo _file;
	}
}
