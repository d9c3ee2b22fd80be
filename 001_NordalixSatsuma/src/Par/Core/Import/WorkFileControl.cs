/*
 * Shows the file currently being imported and the list of its tasks as they run. ProgressReport
 * receives ProgressReportEventArgs from the import worker. A file start copies the header fields
 * from the NewFileItem and clears the list. A task start appends a WorkFileTaskControl row, and
 * update and end reports change that row. The Cancel button raises a bubbling routed Cancel event
 * for a containing element to handle.
 */
using System.Windows;
using Nordalix.Satsuma.Utility.Core;
using System.Windows.Controls;
using log4net;
using System.Reflection;
using System.Diagnostics;

namespace Nordalix.Satsuma.Par.Core.Import
{
	/// <summary>
	/// Interaction logic for WorkFileControl.xaml
	/// </summary>
	internal partial class WorkFileControl : UserControl
	{
		/// <summary>
		/// The row for the task in progress, null between tasks. Update and end reports use it
		/// without a null check, so each must follow a task start for the same file; a file start
		/// also resets it.
		/// </summary>
		private WorkFileTaskControl _currentTask;

		/// <summary>
		/// Cancellation event.
		/// </summary>
		public static readonly RoutedEvent CancelEvent = EventManager.RegisterRoutedEvent(
			"Cancel", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WorkFileControl));

		/// <summary>
		/// Cancel button title dependency property.
		/// </summary>
		protected static readonly DependencyProperty CancelTitleProperty =
			DependencyProperty.Register(
				"CancelTitle", typeof(string), typeof(WorkFileControl));

		/// <summary>
		/// New file date created dependency property.
		/// </summary>
		protected static readonly DependencyProperty DateCreatedProperty =
			DependencyProperty.Register(
				"DateCreated", typeof(string), typeof(WorkFileControl));

		/// <summary>
		/// New file date created title dependency property.
		/// </summary>
		protected static readonly DependencyProperty DateCreatedTitleProperty =
			DependencyProperty.Register(
				"DateCreatedTitle", typeof(string), typeof(WorkFileControl));

		/// <summary>
		/// New file date modified dependency property.
		/// </summary>
		protected static readonly DependencyProperty DateModifiedProperty =
			DependencyProperty.Register(
				"DateModified", typeof(string), typeof(WorkFileControl));

		/// <summary>
		/// New file date modified title dependency property.
		/// </summary>
		protected static readonly DependencyProperty DateModifiedTitleProperty =
			DependencyProperty.Register(
				"DateModifiedTitle", typeof(string), typeof(WorkFileControl));

		/// <summary>
		/// New file icon image dependency property.
		/// </summary>
		protected static readonly DependencyProperty FileIconProperty =
			DependencyProperty.Register(
				"FileIcon", typeof(System.Windows.Media.ImageSource), typeof(WorkFileControl));

		/// <summary>
		/// New file name dependency property.
		/// </summary>
		protected static readonly DependencyProperty FileNameProperty =
			DependencyProperty.Register(
				"FileName", typeof(string), typeof(WorkFileControl));

		/// <summary>
		/// New file size dependency property.
		/// </summary>
		protected static readonly DependencyProperty FileSizeProperty =
			DependencyProperty.Register(
				"FileSize", typeof(string), typeof(WorkFileControl));

		/// <summary>
		/// New file size title dependency property.
		/// </summary>
		protected static readonly DependencyProperty FileSizeTitleProperty =
			DependencyProperty.Register(
				"FileSizeTitle", typeof(string), typeof(WorkFileControl));

		/// <summary>
		/// Constructor:
		/// </summary>
		public WorkFileControl()
		{
			InitializeComponent();

			// Bindings in the XAML resolve against this control's own dependency properties.
			DataContext = this;
		}

		/// <summary>
		/// Host the cancellation event for the container.
		/// </summary>
		public event System.Windows.RoutedEventHandler Cancel
		{
			// Handlers go through the routed-event system, so an ancestor that registers for
			// CancelEvent also receives the event as it bubbles up.
			add
			{
				AddHandler(CancelEvent, value);
			}
			remove
			{
				RemoveHandler(CancelEvent, value);
			}
		}

		/// <summary>
		/// Raise the cancellation event.
		/// </summary>
		protected void RaiseCancelEvent()
		{
			RoutedEventArgs newEventArgs = new RoutedEventArgs(WorkFileControl.CancelEvent);
			RaiseEvent(newEventArgs);
		}

		/// <summary>
		/// Cancel button title.
		/// </summary>
		protected string CancelTitle
		{
			get
			{
				return (string)GetValue(CancelTitleProperty);
			}
			set
			{
				SetValue(CancelTitleProperty, value);
			}
		}

		/// <summary>
		/// New file date created.
		/// </summary>
		protected string DateCreated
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
		/// New file date created title.
		/// </summary>
		protected string DateCreatedTitle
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
		/// New file date modified.
		/// </summary>
		protected string DateModified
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
		/// New file date modified title.
		/// </summary>
		protected string DateModifiedTitle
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
		/// New file icon image.
		/// </summary>
		public System.Windows.Media.ImageSource FileIcon
		{
            get
            {
                return GetValue(FileIconProperty) as System.Windows.Media.ImageSource;
            }

            set
            {
                SetValue(FileIconProperty, value);
            }
		}

		/// <summary>
		/// New file name.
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
		/// New file size.
		/// </summary>
		protected string FileSize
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
		/// New file size title.
		/// </summary>
		protected string FileSizeTitle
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
		/// Set the work file.
		/// </summary>
		public NewFileItem WorkFile
		{
			set
			{
				// Setting a file clears the old task rows first. The header fields are copied
				// values, not bindings, so later changes on the NewFileItem do not show here.
				_currentTask = null;

                TaskList.Children.Clear();

				if (value != null)
				{
					FileIcon = value.FileIcon;
					FileName = value.FileName;
					DateCreatedTitle = value.DateCreatedTitle;
					DateCreated = value.DateCreated;
					DateModifiedTitle = value.DateModifiedTitle;
					DateModified = value.DateModified;
					FileSizeTitle = value.FileSizeTitle;
					FileSize = value.FileSize;
				}
				else
				{
					// A null file blanks the whole header.
					FileIcon = null;
					FileName = string.Empty;
					DateCreatedTitle = string.Empty;
					DateCreated = string.Empty;
					DateModifiedTitle = string.Empty;
					DateModified = string.Empty;
					FileSizeTitle = string.Empty;
					FileSize = string.Empty;
				}
			}
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			// The button click becomes this control's Cancel event; the control itself does
			// nothing else on cancel.
			RaiseCancelEvent();
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			// The button text is set on Loaded, so it stays empty until the control is in the
			// visual tree.
			CancelTitle = LanguageBundle.GetString("WorkFileControl.Cancel");
		}

		// Public methods.
		public void BeginWorkTask(string message)
		{
			// Same steps as the task-start report: a new row showing the busy indicator, appended
			// to the list and scrolled into view.
			_currentTask = new WorkFileTaskControl();
			_currentTask.BeginTask(message);

            TaskList.Children.Add(_currentTask);
			// Scrolls the enclosing ScrollViewer so the newest row is visible.
			_currentTask.BringIntoView();
		}

		public void EndWorkTask(string message, bool succeeded)
		{
			// Needs a prior BeginWorkTask. The row keeps its final text after the reference is
			// dropped.
			_currentTask.EndTask(message, succeeded);
			_currentTask = null;
		}

		/// <summary>
		/// Entry point for work progress reported to client thread.
		/// </summary>
		public void ProgressReport(ProgressReportEventArgs e)
		{
			// This method changes WPF elements, so it has to run on the thread that owns this
			// control.
			switch (e.Status)
			{
				case ProgressStatus.BeginFileImport:
					WorkFile = e.WorkItem;
					break;

				case ProgressStatus.BeginFileImportTask:
					_currentTask = new WorkFileTaskControl();
					_currentTask.BeginTask(e.Message);

					TaskList.Children.Add(_currentTask);
					_currentTask.BringIntoView();
					break;

				case ProgressStatus.UpdateFileImportTask:
					_currentTask.Text = e.Message;
					break;

				case ProgressStatus.EndFileImportTask:
					// Success is always passed as true here.
					_currentTask.EndTask(e.Message, true);
					_currentTask = null;
					break;

				// Whole-import statuses, and the per-file end statuses not listed, leave the
				// display as it is.
				case ProgressStatus.BeginImport:
					break;

				case ProgressStatus.EndImport:
					break;

				case ProgressStatus.EndImportCancelled:
					break;

				case ProgressStatus.EndImportFailed:
					break;
			}

			_log.Debug("Progress report handled by the worker control.");
		}

		// Member variables.
		private static readonly ILog _log = ClientLog.GetLog(
			MethodBase.GetCurrentMethod().DeclaringType);
	}
}
