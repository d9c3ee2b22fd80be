/*
 * Carries one progress report from the import worker to the user interface. The status and message
 * are fixed at construction; the sender sets the file item, file count and zero-based file index
 * afterwards.
 */
using System;

namespace Nordalix.Satsuma.Par.Core.Import
{
	/// <summary>
	/// Event arguments for progress report type events. Passed between client
	/// and worker threads.
	/// </summary>
	/// <remarks>
	/// Thread communication: Client and worker threads instantiate and raise
	/// progress report events by use of instances of this class.
	/// </remarks>
	internal class ProgressReportEventArgs : EventArgs
	{
		/// <summary>
		/// Message to be presented to the user.
		/// </summary>
		public string Message
		{
			get
			{
				return _message;
			}
		}

		/// <summary>
		/// Progress status
		/// </summary>
		public ProgressStatus Status
		{
			get
			{
				return _status;
			}
		}

		/// <summary>
		/// Work item to be presented in the header.
		/// </summary>
		public NewFileItem WorkItem
		{
			get
			{
				return _item;
			}
			set
			{
				_item = value;
			}
		}

		/// <summary>
		/// Work count to be presented in the title in the header.
		/// </summary>
		public int WorkCount
		{
			get
			{
				return _count;
			}
			set
			{
				_count = value;
			}
		}

		/// <summary>
		/// Work index to be presented in the title in the header.
		/// </summary>
		public int WorkIndex
		{
			get
			{
				return _index;
			}
			set
			{
				_index = value;
			}
		}

		/// <summary>
		/// Constructor by use og arguments.
		/// </summary>
		public ProgressReportEventArgs(ProgressStatus status, string message)
		{
			// Status and message have no setters, so they cannot change once the arguments are
			// built. A null message is stored as given.
			_status = status;
			_message = message;
		}

		// Member variables.
		private NewFileItem _item = null;
		/// <summary>
		/// Count and index stay 0 until the sender sets them, as do the work item's null and the
		/// message's empty default.
		/// </summary>
		private int _count = 0;
		private int _index = 0;
		private string _message = string.Empty;
		private ProgressStatus _status;
	}
}
