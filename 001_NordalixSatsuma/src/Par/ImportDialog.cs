/*
 * Lists the .txt files waiting in the dispatcher's import folder and the past import runs kept
 * under its history folder, and imports the checked files on a separate thread. When the window's
 * content is rendered, it opens the dispatcher's database, fills both lists and validates once;
 * the buttons then refresh the lists, switch database or settings, validate, or start an import.
 * Import_Click orders the checked files by a date-and-name key and hands them to an ImportWorker
 * on a new Thread. The worker's progress reports are sent back to the window's thread by
 * Worker_ProgressReport. Closing during an import is held off until the thread ends, with
 * _workerThread, _worker and _cancelImportAndClose shared between the handlers that decide this.
 */
using Nordalix.Satsuma.Utility.Core;
using Nordalix.Satsuma.Par.Core.Import;
using Nordalix.Satsuma.Client;
using System.IO;
using Nordalix.Satsuma.Gui;
using log4net;
using System.Reflection;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Nordalix.Satsuma.Par {
    /// <summary>
    /// Interaction logic for ImportDialog.xaml
    /// </summary>
    public partial class ImportDialog : Window
    {
        /// <summary>
        /// Logger for the declaring type, used for debug traces of the connected database and of
        /// incoming progress reports, and for errors raised while handling a report.
        /// </summary>
        private static readonly log4net.ILog _log = ClientLog.GetLog(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Backing list for FilesList, attached as its ItemsSource in Window_ContentRendered.
        /// RefreshFiles keeps existing entries whose file is still in the import folder rather than
        /// re-creating them, so their IsChecked state survives a refresh; Import_Click reads the
        /// checked ones.
        /// </summary>
        private ObservableCollection<NewFileItem> _filesItems = new ObservableCollection<NewFileItem>();

        internal delegate void HandleProgressReportCallback(ProgressReportEventArgs e);
        /// <summary>
        /// Set once the user agrees to cancel a running import and close. Later close attempts are
        /// then cancelled without asking again, and the "import cancelled" message is not shown,
        /// because the window is about to close.
        /// </summary>
        private bool _cancelImportAndClose;
        /// <summary>
        /// Source of the client, language, database, folders, validator and config used by every
        /// handler; assigned in the constructor and never replaced.
        /// </summary>
        private IImportDispatcher _dispatcher;
        /// <summary>
        /// Exists only between a confirmed cancel-and-close and the actual close; QuitTimer_Tick
        /// stops it and sets it back to null.
        /// </summary>
        private DispatcherTimer _quitTimer;

        /// <summary>
        /// Worker and thread of the current or most recent import; IsAlive checks on the thread
        /// block a second import and decide whether closing must wait.
        /// </summary>
        private ImportWorker _worker;
        private Thread _workerThread;

		/// <summary>
		/// Creates a new instance of this class.
		/// </summary>
        public ImportDialog(IImportDispatcher dispatcher) {
            InitializeComponent();

            // Set data context to this class
            DataContext = this;

            // Runs outside the try below, so a null dispatcher makes the constructor throw; the
            // language must be set before Window_Loaded reads any captions.
            LanguageBundle.Initialize(dispatcher.Client.Language);

            // Failures here are swallowed, so the window simply opens with its default size and
            // position.
            try {
                _dispatcher = dispatcher;
                
                DialogUtility dialog = new DialogUtility(this);
                // Restores the geometry that Window_Closing stores through SaveSizeAndPosition
                // when no import is running.
                dialog.LoadSizeAndPosition();
            }
            catch {
            }
        }

        #region Properties
        /// <summary>
        /// Localized button and tab captions that the XAML binds to through DataContext = this; all
        /// of them stay null until Window_Loaded fills them.
        /// </summary>
        protected string ArchiveTitle {
            get { return (string)GetValue(ArchiveTitleProperty); }
            set { SetValue(ArchiveTitleProperty, value); }
        }

        protected string CloseTitle {
            get { return (string)GetValue(CloseTitleProperty); }
            set { SetValue(CloseTitleProperty, value); }
        }

        protected string DatabasesTitle {
            get { return (string)GetValue(DatabasesTitleProperty); }
            set { SetValue(DatabasesTitleProperty, value); }
        }

        protected string FilesTitle {
            get { return (string)GetValue(FilesTitleProperty); }
            set { SetValue(FilesTitleProperty, value); }
        }

        protected string ImportTitle {
            get { return (string)GetValue(ImportTitleProperty); }
            set { SetValue(ImportTitleProperty, value); }
        }

        protected string RefreshArchiveTitle {
            get { return (string)GetValue(RefreshArchiveTitleProperty); }
            set { SetValue(RefreshArchiveTitleProperty, value); }
        }

        protected string RefreshFilesTitle {
            get { return (string)GetValue(RefreshFilesTitleProperty); }
            set { SetValue(RefreshFilesTitleProperty, value); }
        }

        protected string SaveSettingsFileTitle {
            get { return (string)GetValue(SaveSettingsFileTitleProperty); }
            set { SetValue(SaveSettingsFileTitleProperty, value); }
        }

        protected string SettingsTitle {
            get { return (string)GetValue(SettingsTitleProperty); }
            set { SetValue(SettingsTitleProperty, value); }
        }

        protected string SettingsFileTitle {
            get { return (string)GetValue(SettingsFileTitleProperty); }
            set { SetValue(SettingsFileTitleProperty, value); }
        }

        protected string ValidateTitle {
            get { return (string)GetValue(ValidateTitleProperty); }
            set { SetValue(ValidateTitleProperty, value); }
        }
        #endregion

        #region Dependency properties
        /// <summary>
        /// Registered without default metadata, so each caption's default is null.
        /// </summary>
        protected static readonly DependencyProperty ArchiveTitleProperty = DependencyProperty.Register("ArchiveTitle", typeof(string), typeof(ImportDialog));

        protected static readonly DependencyProperty CloseTitleProperty = DependencyProperty.Register("CloseTitle", typeof(string), typeof(ImportDialog));

        protected static readonly DependencyProperty DatabasesTitleProperty = DependencyProperty.Register("DatabasesTitle", typeof(string), typeof(ImportDialog));

        protected static readonly DependencyProperty FilesTitleProperty = DependencyProperty.Register("FilesTitle", typeof(string), typeof(ImportDialog));

        protected static readonly DependencyProperty ImportTitleProperty = DependencyProperty.Register("ImportTitle", typeof(string), typeof(ImportDialog));

        protected static readonly DependencyProperty RefreshArchiveTitleProperty = DependencyProperty.Register("RefreshArchiveTitle", typeof(string), typeof(ImportDialog));

        protected static readonly DependencyProperty RefreshFilesTitleProperty = DependencyProperty.Register("RefreshFilesTitle", typeof(string), typeof(ImportDialog));

        protected static readonly DependencyProperty SaveSettingsFileTitleProperty = DependencyProperty.Register("SaveSettingsFileTitle", typeof(string), typeof(ImportDialog));

        protected static readonly DependencyProperty SettingsTitleProperty = DependencyProperty.Register("SettingsTitle", typeof(string), typeof(ImportDialog));

        protected static readonly DependencyProperty SettingsFileTitleProperty = DependencyProperty.Register("SettingsFileTitle", typeof(string), typeof(ImportDialog));

        protected static readonly DependencyProperty ValidateTitleProperty = DependencyProperty.Register("ValidateTitle", typeof(string), typeof(ImportDialog));
        #endregion

        #region Event methods

        /// <summary>
        /// Goes through Window_Closing, which can cancel the close while an import thread is alive.
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e) {
            Close();
        }

        private void Databases_Click(object sender, RoutedEventArgs e) {
            try {
                // The wait cursor is set only after this call returns, so it does not cover the
                // interactive browsing; RefreshAll then updates the title and both lists for
                // whatever database is now selected, and any exception, for example from a missing
                // database, ends in the message box below.
                _dispatcher.BrowseDatabases();
                Cursor = Cursors.Wait;

                RefreshAll();
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message, _dispatcher.Client.ClientName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            finally {
                Cursor = Cursors.Arrow;
            }
        }

        private void Import_Click(object sender, RoutedEventArgs e) {
            try {
                // Only one import may run at a time; a click during a live import does nothing.
                if (_workerThread != null && _workerThread.IsAlive) {
                    return;
                }

                Cursor = Cursors.Wait;

                // Validate stores its outcome in _dispatcher.Validated, so the check below sees
                // the fresh result. If it finds errors, it shows the ValidatorDialog and no import
                // starts; warnings alone are allowed here.
                if (!_dispatcher.Validated) {
                    Validate(true, true);
                }

                if (_dispatcher.Validated) {
                    List<NewFileItem> items = new List<NewFileItem>();
                    foreach (NewFileItem nfi in _filesItems) {
                        if (nfi.IsChecked) {
                            items.Add(nfi);
                        }
                    }

                    if (items.Count > 0) {
                        // Sort list
                        SortedList<string, NewFileItem> list = new SortedList<string, NewFileItem>();
                        foreach (NewFileItem item in items) {
                            // The list is ordered by comparing these keys as strings, so it
                            // follows the text form of DateModified, then FileName. Two checked
                            // items with the same date text and name become one key, and only the
                            // first is kept.
                            string key = string.Format("{0} - {1}", item.DateModified, item.FileName);
                            if (!list.ContainsKey(key)) {
                                list.Add(key, item);
                            }
                        }

                        // Do importing
                        _worker = new ImportWorker(_dispatcher, list);
                        // Subscribed before the thread starts, so the worker's first report cannot
                        // be raised before the window listens.
                        _worker.ProgressReport += new ProgressReportEventHandler(Worker_ProgressReport);

                        // Work runs on a new thread, so this handler returns at once and the
                        // finally below resets the cursor while the import goes on; its results
                        // arrive only through ProgressReport.
                        _workerThread = new Thread(new ThreadStart(_worker.Work));
                        _workerThread.Start();
                    }
                    else {
                        // Shown when validation passed but no file is checked; no thread is
                        // started.
                        MessageBox.Show(LanguageBundle.GetString("ImportDialog.NoFileIsChecked"), _dispatcher.Client.ClientName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message, _dispatcher.Client.ClientName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            finally {
                Cursor = Cursors.Arrow;
            }
        }

        private void QuitTimer_Tick(object sender, EventArgs e) {
            // Fires once per second after a confirmed cancel-and-close. When the thread has ended,
            // it drops the timer and closes again; this time Window_Closing finds no live thread,
            // saves the layout and lets the window close.
            if (_workerThread == null || !_workerThread.IsAlive) {
                _quitTimer.Stop();
                _quitTimer = null;

                Close();
            }
        }

        private void RefreshAll() {
            // Needs _dispatcher.Database to be set, because DisplayName is read here and in the
            // title; callers run it only after the database was opened or chosen.
            _log.DebugFormat("Connected to the database '{0}'.", _dispatcher.Database.DisplayName);

            // The window title becomes "ClientName - DisplayName".
            this.Title = string.Format("{0} - {1}", _dispatcher.Client.ClientName, _dispatcher.Database.DisplayName);

            RefreshFiles();
            // The archive is refreshed after the files, so a finished import both drops its files
            // from the list and shows its new run here.
            RefreshArchive();
        }

        private void RefreshArchive() {
            // The archive list is rebuilt from disk on every call instead of being updated in
            // place.
            if (ArchiveList.Items.Count > 0) {
                ArchiveList.Items.Clear();
            }

            SortedList<string, DirectoryInfo> directories = new SortedList<string, DirectoryInfo>();

            // Finished runs are subfolders of Archive\Completed and Archive\Failed under
            // ImportHistoryFolder. A missing folder is skipped, which leaves the list empty when
            // neither exists.
            DirectoryInfo completedDir = new DirectoryInfo(Path.Combine(_dispatcher.ImportHistoryFolder, @"Archive\Completed"));
            if (completedDir != null && completedDir.Exists) {
                foreach (DirectoryInfo info in completedDir.GetDirectories()) {
                    // The key is the creation time in yyyy-MM-dd HH:mm:ss form, whose text order
                    // matches time order, followed by the full path. Runs created in the same
                    // second still get distinct keys, and completed and failed runs sort together.
                    string key = string.Format("{0}{1}", info.CreationTime.ToString("yyyy-MM-dd HH:mm:ss"), info.FullName);
                    if (!directories.ContainsKey(key)) {
                        directories.Add(key, info);
                    }
                }
            }

            DirectoryInfo failedDir = new DirectoryInfo(Path.Combine(_dispatcher.ImportHistoryFolder, @"Archive\Failed"));
            if (failedDir != null && failedDir.Exists) {
                foreach (DirectoryInfo info in failedDir.GetDirectories()) {
                    string key = string.Format("{0}{1}", info.CreationTime.ToString("yyyy-MM-dd HH:mm:ss"), info.FullName);
                    if (!directories.ContainsKey(key)) {
                        directories.Add(key, info);
                    }
                }
            }

            if (directories.Count > 0) {
                // Walks the sorted keys from last to first, so the newest run appears at the top
                // of ArchiveList.
                for (int i = directories.Count - 1; i >= 0; i--) {
                    ArchiveList.Items.Add(new ArchiveItem(_dispatcher.Client, directories.Values[i]));
                }
            }
        }

        private void RefreshArchive_Click(object sender, RoutedEventArgs e) {
            Cursor = Cursors.Wait;
            try {
                RefreshArchive();
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message, _dispatcher.Client.ClientName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            finally {
                Cursor = Cursors.Arrow;
            }
        }

        private void RefreshFiles() {
            // With no import folder configured, or a folder that no longer exists, the else branch
            // empties the list.
            if (!string.IsNullOrEmpty(_dispatcher.ImportFolder) && Directory.Exists(_dispatcher.ImportFolder)) {
                // Try to refresh
                StringCollection filesFinishedOrInProgress = new StringCollection();
                // Walks backwards because RemoveAt shifts later indices. An entry is kept only if
                // its file still exists directly in the import folder, compared
                // case-insensitively; files that were moved away, for example into the archive, or
                // deleted, are dropped.
                for (int w = _filesItems.Count - 1; w >= 0; w--) {
                    _filesItems[w].File.Refresh();

                    if (_filesItems[w].File.Exists) {
                        if (string.Compare(_filesItems[w].File.Directory.FullName, _dispatcher.ImportFolder, true) == 0) {
                            // Kept paths are stored in lower case, so the scan below matches them
                            // without regard to case and does not add a file twice.
                            filesFinishedOrInProgress.Add(_filesItems[w].File.FullName.ToLower());
                        }
                        else {
                            _filesItems.RemoveAt(w);
                        }
                    }
                    else {
                        _filesItems.RemoveAt(w);
                    }
                }

                DirectoryInfo dirInfo = new DirectoryInfo(_dispatcher.ImportFolder);
                // A three-letter pattern such as *.txt can also match longer extensions that start
                // with .txt, so the extension is checked again below.
                foreach (FileInfo fileInfo in dirInfo.GetFiles("*.txt")) {
                    if (string.Compare(fileInfo.Extension, ".txt", true) != 0) {
                        continue;
                    }

                    if (!filesFinishedOrInProgress.Contains(fileInfo.FullName.ToLower())) {
                        _filesItems.Add(new NewFileItem(fileInfo));
                    }
                }

                // Items.Refresh makes the list view show the reloaded entries.
                FilesList.Items.Refresh();
            }
            else {
                if (_filesItems.Count > 0) {
                    _filesItems.Clear();
                    FilesList.Items.Refresh();
                }
            }
        }

        private void RefreshFiles_Click(object sender, RoutedEventArgs e) {
            Cursor = Cursors.Wait;
            try {
                RefreshFiles();
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message, _dispatcher.Client.ClientName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            finally {
                Cursor = Cursors.Arrow;
            }
        }

        private void SaveSettingsFile_Click(object sender, RoutedEventArgs e) {
            try {
                // The settings are saved only when validation passes with warnings allowed.
                // Validate catches its own exceptions and returns false, so a failed validation
                // shows its dialog and saves nothing.
                if (Validate(true, true)) {
                    _dispatcher.UpdateConfig(false);
                }
            }
            catch (Exception ex) {
                Cursor = Cursors.Arrow;
                MessageBox.Show(ex.Message, LanguageBundle.GetString("Application.OneByOne"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            finally {
                Cursor = Cursors.Arrow;
            }
        }

        private void Settings_Click(object sender, RoutedEventArgs e) {
            try {
                // Configure runs before the wait cursor is set and before RefreshAll, so the list
                // and title reflect any changed folders or database.
                _dispatcher.Configure();
                Cursor = Cursors.Wait;

                RefreshAll();
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message, LanguageBundle.GetString("Application.Import"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            finally {
                Cursor = Cursors.Arrow;
            }
        }

        private void SettingsFile_Click(object sender, RoutedEventArgs e) {
            try {
                Cursor = Cursors.Wait;

                // Opens the settings file in Notepad only when a config is loaded and its file
                // exists on disk; otherwise the click does nothing.
                if (_dispatcher.Config != null && File.Exists(_dispatcher.Config.FileName)) {
                    Process.Start("notepad.exe", _dispatcher.Config.FileName);
                }
            }
            catch (Exception ex) {
                Cursor = Cursors.Arrow;
                MessageBox.Show(ex.Message, LanguageBundle.GetString("Application.Import"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            finally {
                Cursor = Cursors.Arrow;
            }
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            try {
            }
            finally {
                // Only resets the cursor when the selected tab changes.
                Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Sets _dispatcher.Validated to true whenever there are no errors, but returns true only
        /// when the dialog is not needed. For example, with ErrorCount 0, two items and
        /// allowWarnings false, Validated becomes true, the ValidatorDialog is shown and the method
        /// returns false. An exception shows a message and returns false.
        /// </summary>
        private bool Validate(bool allowWarnings, bool silentOk) {
            bool validated = false;

            try {
                Client.Validator validator = _dispatcher.Validator;

                _dispatcher.Validated = validator.ErrorCount == 0;

                if ((validator.ErrorCount > 0) || (validator.Items.Count > 0 && !allowWarnings)) {
                    Cursor = Cursors.Arrow;

                    // Shown modally with this window as owner, so the caller resumes only after it
                    // is dismissed.
                    ValidatorDialog dialog = new ValidatorDialog(_dispatcher.Client, validator.Items);
                    dialog.Owner = this;
                    dialog.ShowDialog();
                }
                else {
                    validated = true;

                    // silentOk hides the OK message for the automatic checks made by Import_Click,
                    // SaveSettingsFile_Click and Window_ContentRendered.
                    if (!silentOk) {
                        MessageBox.Show(LanguageBundle.GetString("Validation.OK"), _dispatcher.Client.ClientName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message, _dispatcher.Client.ClientName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }

            return validated;
        }

        private void Validator_Click(object sender, RoutedEventArgs e) {
            Cursor = Cursors.Wait;
            try {
                // The strict, non-silent check: any item at all shows the dialog, and a result
                // with no items shows the Validation.OK message.
                Validate(false, false);
            }
            finally {
                Cursor = Cursors.Arrow;
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e) {
            try {
                // While the import thread is alive, every close is cancelled. The question is
                // asked only until the user answers yes; answering no leaves the import running
                // and the window open.
                if (_workerThread != null && _workerThread.IsAlive) {
                    // do not close yet
                    e.Cancel = true;

                    if (!_cancelImportAndClose && System.Windows.MessageBox.Show(LanguageBundle.GetString("ImportDialog.CancelAndClose"), _dispatcher.Client.ClientName, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes) {
                        _cancelImportAndClose = true;

                        // cancel on sub thread
                        _worker.RequestAbort();

                        // check for thread up
                        _quitTimer = new DispatcherTimer();
                        // One second: 0 days, 0 hours, 0 minutes, 1 second.
                        _quitTimer.Interval = new TimeSpan(0, 0, 0, 1);
                        _quitTimer.Tick += new EventHandler(QuitTimer_Tick);
                        _quitTimer.Start();
                    }
                }
                else {
                    DialogUtility dialog = new DialogUtility(this);
                    // The layout is saved only on a close that actually goes ahead. Exceptions in
                    // this handler are swallowed, so they never block closing.
                    dialog.SaveSizeAndPosition();
                }
            }
            catch {
            }
        }

        private void Window_ContentRendered(object sender, EventArgs e) {
            try {
                Cursor = Cursors.Wait;

                Threading.WaitForPriority(System.Windows.Threading.DispatcherPriority.Background);

                // Binds the file list only now, after the window has been shown, so the earlier
                // refreshes in this handler fill a list that is already on screen.
                FilesList.ItemsSource = _filesItems;

                // When the database is missing or not open, one attempt is made to open it; a null
                // database or a failed open ends in the DatabaseUnavailable message.
                if (_dispatcher.Database == null || !_dispatcher.Database.IsOpen) {
                    // Open the specified database
                    try {
                        if (_dispatcher.Database != null) {
                            _dispatcher.Database.Open();
                            if (!_dispatcher.Database.IsOpen) {
                                throw new Exception(LanguageBundle.GetString("ImportDialog.DatabaseUnavailable"));
                            }
                        }
                        else {
                            throw new Exception(LanguageBundle.GetString("ImportDialog.DatabaseUnavailable"));
                        }
                    }
                    catch (Exception ex) {
                        Cursor = Cursors.Arrow;
                        MessageBox.Show(ex.Message, _dispatcher.Client.ClientName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                }

                // Without an open database the window closes itself right after the message.
                // Otherwise both lists are filled, and validation runs silently unless the
                // dispatcher is already validated.
                if (_dispatcher.Database != null && _dispatcher.Database.IsOpen) {
                    RefreshAll();

                    if (!_dispatcher.Validated) {
                        Validate(true, true);
                    }
                }
                else {
                    Close();
                }
            }
            catch (Exception ex) {
                Cursor = Cursors.Arrow;
                MessageBox.Show(ex.Message, _dispatcher.Client.ClientName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }

            // Resets the cursor on every path, including after Close.
            Cursor = Cursors.Arrow;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            this.Title = _dispatcher.Client.ClientName;

            this.ArchiveTitle = LanguageBundle.GetString("ImportDialog.Archive");
            this.CloseTitle = LanguageBundle.GetString("ImportDialog.Close");
            this.DatabasesTitle = LanguageBundle.GetString("ImportDialog.Databases");
            this.FilesTitle = LanguageBundle.GetString("ImportDialog.Files");
            this.ImportTitle = LanguageBundle.GetString("ImportDialog.Import");
            this.RefreshArchiveTitle = LanguageBundle.GetString("ImportDialog.RefreshArchive");
            this.RefreshFilesTitle = LanguageBundle.GetString("ImportDialog.RefreshFiles");
            this.SettingsTitle = LanguageBundle.GetString("ImportDialog.Settings");
            this.ValidateTitle = LanguageBundle.GetString("ImportDialog.Validate");
            this.SaveSettingsFileTitle = LanguageBundle.GetString("ImportDialog.SaveSettingsFile");
            this.SettingsFileTitle = LanguageBundle.GetString("ImportDialog.SettingsFile");
            
            // The Databases button is shown only for the Pro client application type.
            if (_dispatcher.Client.ClientApplicationType != ClientApplicationType.Pro) {
                DatabasesButton.Visibility = Visibility.Collapsed;
            }
        }

        private void Worker_ProgressReport(ProgressReportEventArgs e) {
            // Reports arrive on the worker thread. Here the method re-posts itself to the window's
            // dispatcher with BeginInvoke and returns without waiting, so the worker is not
            // blocked and the UI is touched only on its own thread; errors from posting are
            // ignored.
            if (!this.Dispatcher.Thread.Equals(Thread.CurrentThread)) {
                try {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ProgressReportEventHandler(Worker_ProgressReport), e);
                }
                catch {
                    // Just ignore this
                }
            }
            else {
                try {
                    _log.DebugFormat("Receiving progress report from the worker. [status={0}]", e.Status.ToString());

                    // The three end statuses hide the progress control, show their message and
                    // call RefreshAll, so imported files leave the list and the new run appears in
                    // the archive. MessageBox.Show is modal, so this work waits until the user
                    // dismisses the message.
                    switch (e.Status) {
                        case ProgressStatus.BeginImport:
                            WorkFileControl.Visibility = Visibility.Visible;
                            break;
                        case ProgressStatus.EndImport:
                            WorkFileControl.Visibility = Visibility.Hidden;
                            MessageBox.Show(LanguageBundle.GetString("ImportDialog.ImportSucceeded"), _dispatcher.Client.ClientName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            RefreshAll();
                            break;
                        case ProgressStatus.EndImportCancelled:
                            WorkFileControl.Visibility = Visibility.Hidden;
                            // Suppressed when the cancel came from closing the window, since
                            // QuitTimer_Tick closes the window without any further prompt.
                            if (!_cancelImportAndClose) {
                                MessageBox.Show(LanguageBundle.GetString("ImportDialog.ImportCancelled"), _dispatcher.Client.ClientName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            }

                            RefreshAll();
                            break;
                        case ProgressStatus.EndImportFailed:
                            WorkFileControl.Visibility = Visibility.Hidden;
                            MessageBox.Show(LanguageBundle.GetString("ImportDialog.ImportFailed", new string[] { e.Message }), _dispatcher.Client.ClientName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            RefreshAll();
                            break;
                        case ProgressStatus.BeginFileImport:
                            break;
                        case ProgressStatus.EndFileImport:
                            break;
                    }

                    _log.Debug("Dispatching progress report to the worker control.");
                    // Each report, the end statuses included, is also passed to the progress
                    // control after the switch.
                    WorkFileControl.ProgressReport(e);
                }
                catch (Exception ex) {
                    _log.Error("Failed to handle progress report.", ex);
                    MessageBox.Show(ex.Message, _dispatcher.Client.ClientName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
        }

        private void WorkFileControl_Cancel(object sender, RoutedEventArgs e) {
            // Asks the running worker to stop but leaves the window open. Unlike Window_Closing,
            // it leaves _cancelImportAndClose unset, so a cancelled-end report still shows its
            // message.
            if (_workerThread != null && _workerThread.IsAlive && _worker != null) {
                _worker.RequestAbort();
            }
        }
        #endregion
    }
}
