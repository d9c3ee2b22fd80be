/*
 * Fills in the title, export folder, mapping control and record count when loaded. On Apply it
 * locks the inputs, subscribes to the dispatcher's progress and completion events and starts the
 * export. Progress messages and the completion are marshalled to the window's thread. Completion
 * unsubscribes, then either logs and shows the error and unlocks the inputs for another try, or
 * shows the result message and ends the dialog with a true result.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using Nordalix.Satsuma.Client;
using Nordalix.Satsuma.Utility.Core;
using Nordalix.Satsuma.Utility.Progress;

namespace Nordalix.Satsuma.Par.Export
{
  /// <summary>
  /// Shows the export mappings; applying them saves them and runs the export through the
  /// dispatcher, showing its progress until it reports completion.
  /// </summary>
  public partial class ExportDialog : Window
  {
    static readonly log4net.ILog _log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    readonly IExportDispatcher _dispatcher;
    /// <summary>
    /// Set from Apply until a failed completion; while it is set, further Apply clicks return at
    /// once, so a second export cannot start alongside the first.
    /// </summary>
    bool _exporting;

    public ExportDialog(IExportDispatcher dispatcher)
    {
      if (dispatcher == null)
        throw new Exception("The parameter [dispatcher] cannot be null.");

      _dispatcher = dispatcher;
      InitializeComponent();
    }

    void ConfigureControl_Apply(object sender, RoutedEventArgs e)
    {
      if (_exporting)
        return;

      _exporting = true;
      ConfigureControl.IsEnabled = false;
      ExportFolderBox.IsEnabled = false;

      // The handlers are attached before Export is called, so events raised synchronously during
      // that call are not missed.
      _dispatcher.ExportInitialized += Dispatcher_ExportProgress;
      _dispatcher.ExportUpdated += Dispatcher_ExportProgress;
      _dispatcher.ExportCompleted += Dispatcher_ExportCompleted;

      try
      {
        _dispatcher.ExportFolder = ExportFolderBox.Text;
        _dispatcher.Export(_dispatcher.SubTables);
      }
      catch (Exception ex)
      {
        // A failure thrown by Export itself takes the same completion path as a reported failure,
        // so the subscriptions are removed and the inputs unlocked again.
        Dispatcher_ExportCompleted(_dispatcher, new SimpleProgressCompletedEventArgs(ex));
      }
    }

    void ConfigureControl_Cancel(object sender, RoutedEventArgs e)
    {
      Close();
    }

    void Dispatcher_ExportProgress(object sender, string message)
    {
      if (!Dispatcher.CheckAccess())
      {
        // Events may arrive on another thread; the handler reposts itself to the window's
        // dispatcher with the same arguments and returns.
        Dispatcher.BeginInvoke(new SimpleProgressEventHandler(Dispatcher_ExportProgress), sender, message);
        return;
      }

      ProgressText.Text = message;
      Threading.WaitForPriority(DispatcherPriority.Background);
    }

    void Dispatcher_ExportCompleted(object sender, SimpleProgressCompletedEventArgs e)
    {
      if (!Dispatcher.CheckAccess())
      {
        Dispatcher.BeginInvoke(new SimpleProgressCompletedEventHandler(Dispatcher_ExportCompleted), sender, e);
        return;
      }

      _dispatcher.ExportInitialized -= Dispatcher_ExportProgress;
      _dispatcher.ExportUpdated -= Dispatcher_ExportProgress;
      _dispatcher.ExportCompleted -= Dispatcher_ExportCompleted;

      if (e.Exception != null)
      {
        _log.Error("The export failed.", e.Exception);
        MessageBox.Show(e.Exception.Message, LanguageBundle.GetString("Application.Export"), MessageBoxButton.OK, MessageBoxImage.Exclamation);

        _exporting = false;
        ConfigureControl.IsEnabled = true;
        ExportFolderBox.IsEnabled = true;
        return;
      }

      MessageBox.Show(string.IsNullOrEmpty(e.Message) ? LanguageBundle.GetString("ExportDialog.Completed") : e.Message,
        LanguageBundle.GetString("Application.Export"), MessageBoxButton.OK, MessageBoxImage.Information);

      // On a window opened with ShowDialog, setting DialogResult closes it.
      DialogResult = true;
    }

    void Window_Loaded(object sender, RoutedEventArgs e)
    {
      try
      {
        Title = LanguageBundle.GetString("Application.Export");
        ExportFolderText.Text = LanguageBundle.GetString("ExportDialog.ExportFolder");
        ExportFolderBox.Text = _dispatcher.ExportFolder;

        ConfigureControl.Setup(_dispatcher);

        CountText.Text = LanguageBundle.GetString("ExportDialog.Count",
          string.Format("{0:#,0}", _dispatcher.GetExportCount(_dispatcher.MainTable)));
      }
      catch (Exception ex)
      {
        _log.Error("ExportDialog.Window_Loaded", ex);
        MessageBox.Show(ex.Message, LanguageBundle.GetString("Application.Export"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
      }
    }
  }
}
