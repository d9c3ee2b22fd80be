/*
 * Runs the import of a set of files: either the files a user picked in the interface (Work) or the
 * files the service found (WorkSilent). For each file, a new ImportFileWorker loads the file,
 * updates companies and then persons, and then unregisters companies and then persons, skipping
 * any step the file has no rows for. Afterwards the file is archived, or restored after a cancel,
 * and the first error stops the loop. Work reports every stage through the ProgressReport
 * delegate, including task reports forwarded from the file worker, and checks RequestAbort between
 * steps. WorkSilent ignores abort, logs task messages, and ends with one summary e-mail. The
 * constructor used decides which file list is set, and each method reads only its own list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Nordalix.Satsuma.Utility.Core;
using System.Reflection;
using System.Diagnostics;

namespace Nordalix.Satsuma.Par.Core.Import
{
	/// <summary>
	/// Worker class for importing selected or silently. Control flow for
	/// methods <see cref="Work"/> and <see cref="WorkSilent"/>:
	/// </summary>
	/// <remarks>
	/// Used of the server for silent import and by the user interface for
	/// import of selected files. The use of server: All files are automatically
	/// imported one by one as soon as they are found. The use of the user
	/// interface: The directory with import files is monitored, but not
	/// imported until the user selects files to import.
	/// Control flow for methods Work and WorkSilent:
	/// .. image:: importflow.*
	/// </remarks>
	/// <item>Start</item>
	/// <item>Load file</item>
	/// <item>Update companies</item>
	/// <item>Update persons</item>
	/// <item>Unregister companies</item>
	/// <item>Unregister persons</item>
	/// <item>End</item>
	internal class ImportWorker
	{
		/// <summary>
		/// Event raised and handled by the user interface control
		/// UpdateProcessControl periodically during import of selected files.
		/// </summary>
		public ProgressReportEventHandler ProgressReport;

		/// <summary>
		/// Call this method to abort import.
		/// </summary>
		public void RequestAbort()
		{
			// Only the first call acts. The current file worker is passed the request too, because
			// Work itself checks the flag only between steps.
			if (_abort == false)
			{
				_abort = true;

				if (_fileWorker != null)
				{
					_fileWorker.RequestAbort();
				}
			}
		}

		/// <summary>
		/// Constructor used by silent import service.
		/// </summary>
		public ImportWorker(
				IImportDispatcher dispatcher,
				SortedList<string, FileInfo> silentFiles)
		{
			// Leaves _workFiles null, so only WorkSilent has a list to read. _workItem also stays
			// null, which sends task reports to the log.
			_dispatcher = dispatcher;
			_silentFiles = silentFiles;
		}

		/// <summary>
		/// Constructor used by user interface.
		/// </summary>
		public ImportWorker(
				IImportDispatcher dispatcher,
				SortedList<string, NewFileItem> workFiles)
		{
			// Leaves _silentFiles null, so WorkSilent returns at once on such an instance.
			_dispatcher = dispatcher;
			_workFiles = workFiles;
		}

		/// <summary>
		/// Call method for import of selected files. Import is done one by one
		/// for each selected files. The result (success or error) is reported
		/// back to the user interface so it can be displayed to the user.
		/// </summary>
		public void Work()
		{
			Exception exception = null;

			// Count and index go into every report so the interface can show progress. The index
			// is zero-based and points at the file in progress; the second of three files is
			// reported as index 1, count 3.
			_workCount = _workFiles.Count;
			_workIndex = 0;

			SendReport(ProgressStatus.BeginImport, null, string.Empty);

			try
			{
				// Files are processed one at a time in SortedList key order.
				foreach (NewFileItem workItem in _workFiles.Values)
				{
					FileInfo worked = null;

					_workItem = workItem;
					// A fresh file worker per file keeps its counts and log separate. Storing it
					// in _fileWorker lets RequestAbort reach it.
					_fileWorker = new ImportFileWorker(_dispatcher);
					_fileWorker.WorkTaskReport += FileWorker_TaskReport;

					try
					{
						SendReport(ProgressStatus.BeginFileImport, _workItem,
							string.Empty);

						_log.DebugFormat(
							"Calling method LoadFile. [file={0}]",
							_workItem.File.FullName);

						// LoadFile returns the FileInfo used later for archiving or restoring. If
						// it throws, worked stays null and the file is neither archived nor
						// restored.
						worked = _fileWorker.LoadFile(_workItem.File, true);

						// The four steps run in this order, with updates before unregistering.
						// Each step is skipped once abort is requested or when the file has no
						// rows of that kind; a file with 10 companies and 0 persons runs only
						// UpdateCompanies and UnregisterCompanies.
						if (_abort == false &&
							_fileWorker.DataCompanyCount > 0)
						{
							_log.Debug("Calling method UpdateCompanies");
							_fileWorker.UpdateCompanies();
						}

						if (_abort == false &&
							_fileWorker.DataPersonCount > 0)
						{
							_log.Debug("Calling methods UpdatePersons");
							_fileWorker.UpdatePersons();
						}

						if (_abort == false &&
							_fileWorker.DataCompanyCount > 0)
						{
							_log.Debug("Calling method UnregisterCompanies.");
							_fileWorker.UnregisterCompanies();
						}

						if (_abort == false &&
							_fileWorker.DataPersonCount > 0)
						{
							_log.Debug("Calling method UnregisterPersons.");
							_fileWorker.UnregisterPersons();
						}
					}
					catch (Exception e)
					{
						// The error is kept and written into the file worker's log document, and
						// it ends the loop after this file's end report.
						_log.Error("ImportWorker", e);
						exception = e;

						AddErrorLog(_fileWorker, e);
					}

					// The file is archived only if it still exists, and the second argument tells
					// MoveToArchive whether the import succeeded. After a cancel the file is
					// restored instead, even if some steps already ran.
					if (worked != null && worked.Exists)
					{
						if (_abort == false)
						{
							_fileWorker.MoveToArchive(worked, exception == null);
						}
						else
						{
							_fileWorker.Restore(worked);
						}
					}

					// The per-file end report is sent for failed files as well; a cancel sends the
					// cancelled variant instead.
					if (_abort == false)
					{
						SendReport(ProgressStatus.EndFileImport, _workItem,
							string.Empty);
					}
					else
					{
						SendReport(ProgressStatus.EndFileImportCancelled, _workItem,
							string.Empty);
					}

					// The index is incremented after the end report, so that report still carries
					// the index of the file it ends.
					_workIndex++;

					// The loop stops after the first failed or cancelled file, and the remaining
					// selected files are not touched.
					if (exception != null ||
						_abort == true)
					{
						break;
					}
				}
			}
			catch (Exception e)
			{
				// Reached only when something outside the per-file try throws, such as a report,
				// the archive move or the restore.
				_log.ErrorFormat("Import of {0} files failed.\n{1}",
					_workCount, e.Message);

				exception = e;
			}

			// A failure takes precedence over a cancel: if both happened, EndImportFailed is sent
			// with the error message.
			if (exception != null)
			{
				SendReport(ProgressStatus.EndImportFailed, null,
					exception.Message);
			}
			else if (_abort == false)
			{
				SendReport(ProgressStatus.EndImport, null,
					string.Empty);
			}
			else
			{
				SendReport(ProgressStatus.EndImportCancelled, null,
					string.Empty);
			}
		}

		/// <summary>
		/// Call method for silent import of new files now. Import is done one
		/// by one for each file. After a successful import the import file is
		/// archived. When all files have been imported and archived, an
		/// notification e-mail is sent. Existing import files are imported at
		/// service start (by use of this method).
		/// </summary>
		public void WorkSilent()
		{
			// A missing or empty list means no import, no log lines and no e-mail.
			if (_silentFiles == null ||
				_silentFiles.Count == 0)
			{
				return;
			}

			Exception exception = null;
			string mailBody = string.Empty;

			// The start time is shown in the e-mail's header lines.
			_workStartTime = DateTime.Now;

			_log.InfoFormat("Begin import of {0} files.",
				_silentFiles.Count.ToString());

			foreach (FileInfo file in _silentFiles.Values)
			{
				FileInfo worked = null;
				ImportFileWorker fileWorker = new ImportFileWorker(_dispatcher);
				// _workItem is null on this path, so FileWorker_TaskReport writes the task
				// messages to the log.
				fileWorker.WorkTaskReport += FileWorker_TaskReport;

				try
				{
					_log.InfoFormat("Begin file import. [file={0}]", file.FullName);

					worked = fileWorker.LoadFile(file, true);

					// Same step order as Work but with no abort checks, so every step that has
					// data runs.
					if (fileWorker.DataCompanyCount > 0)
					{
						fileWorker.UpdateCompanies();
					}

					if (fileWorker.DataPersonCount > 0)
					{
						fileWorker.UpdatePersons();
					}

					if (fileWorker.DataCompanyCount > 0)
					{
						fileWorker.UnregisterCompanies();
					}

					if (fileWorker.DataPersonCount > 0)
					{
						fileWorker.UnregisterPersons();
					}
				}
				catch (Exception e)
				{
					_log.Error("ImportWorker.WorkSilent", e);
					exception = e;

					AddErrorLog(fileWorker, e);
				}

				// Called for every file reached, with success passed as false after an error.
				fileWorker.MoveToArchive(worked, exception == null);

				_log.InfoFormat("Ended file import. [file={0}]", file.FullName);

				// Each file adds its own section to the body, including the failed one, before the
				// loop stops.
				mailBody += ToMailBody(file, fileWorker, exception);

				if (exception != null)
				{
					break;
				}
			}

			if (exception != null)
			{
				_log.ErrorFormat("Import of {0} files failed.\n{1}",
					_silentFiles.Count.ToString(), exception.Message);
			}
			else
			{
				_log.InfoFormat("Ended import of {0} files.",
					_silentFiles.Count.ToString());
			}

			// One mail covers the whole batch and is marked failed if any file failed.
			SendReportMail(mailBody, exception != null);
		}

		/// <summary>
		/// Appends an error element carrying the exception message to the file worker's log
		/// document and saves it to the worker's log file. Any exception raised while doing so is
		/// caught and dropped, so the caller's own error handling and reports go on unchanged.
		/// </summary>
		private void AddErrorLog(ImportFileWorker worker, Exception exception)
		{
			try
			{
				XmlDocument log = worker.LogDocument;
				XmlElement errorElement = log.CreateElement("error");
				errorElement.SetAttribute("message", exception.Message);

				log.DocumentElement.AppendChild(errorElement);

				// Update log file.
				log.Save(worker.LogFilename);
			}
			catch
			{
				// Log failed
			}
		}

		/// <summary>
		/// Passes on the file worker's task reports. In silent mode there is no _workItem, so the
		/// three task statuses are logged and all others are dropped. In Work, each task status is
		/// sent on together with the current file item.
		/// </summary>
		private void FileWorker_TaskReport(ProgressStatus status, string message)
		{
			if (_workItem == null)
			{
				if (status == ProgressStatus.BeginFileImportTask ||
					status == ProgressStatus.UpdateFileImportTask ||
					status == ProgressStatus.EndFileImportTask)
				{
					_log.Info(message);
				}

				return;
			}

			switch (status)
			{
				case ProgressStatus.BeginFileImportTask:
					SendReport(status, _workItem, message);
					break;

				case ProgressStatus.UpdateFileImportTask:
					SendReport(status, _workItem, message);
					break;

				case ProgressStatus.EndFileImportTask:
					SendReport(status, _workItem, message);
					break;
			}
		}
		/// <summary>
		/// Builds the arguments from the current count and index and calls the delegate directly on
		/// the calling thread. Nothing is sent when no handler is set.
		/// </summary>
		private void SendReport(ProgressStatus status, NewFileItem workItem, string message)
		{
			if (ProgressReport != null)
			{
				ProgressReportEventArgs e = new ProgressReportEventArgs(
					status, message);

				e.WorkItem = workItem;
				e.WorkCount = _workCount;
				e.WorkIndex = _workIndex;

				ProgressReport(e);
			}
		}

		/// <summary>
		/// Sends the batch summary e-mail only when SMTP is enabled in the dispatcher's
		/// configuration. The local subject variable collects header lines for the top of the body:
		/// database, import folder, each batch file, and start and end time. The mail's Subject is
		/// a fixed succeeded or failed text. Errors are logged and not rethrown, so a mail problem
		/// never fails the import.
		/// </summary>
		private void SendReportMail(string bodyText, bool failed)
		{
			try
			{
				if (_dispatcher.Config.SmtpIsEnabled == true)
				{
					string subject = LanguageBundle.GetString(
						"ImportWorker.StatusReport");

					subject += LanguageBundle.GetString(
						"ImportWorker.Database",
						_dispatcher.Database.DisplayName);

					subject += LanguageBundle.GetString(
						"ImportWorker.FilePath",
						_dispatcher.ImportFolder);

					// Lists every file of the batch, including any not reached after a failure.
					foreach (FileInfo file in _silentFiles.Values)
					{
						subject += string.Format("\t\t{0}\n", file.Name);
					}

					subject += LanguageBundle.GetString(
						"ImportWorker.Started", _workStartTime.ToString(
						"yyyy-MM-dd HH:mm:ss"));

					subject += LanguageBundle.GetString(
						"ImportWorker.Ended", DateTime.Now.ToString(
						"yyyy-MM-dd HH:mm:ss"));

					_log.InfoFormat(
						"Sending a notification e-mail. [server={0}, port={1}, domain={2}, from={3}, to={4}]",
						_dispatcher.Config.SmtpServer,
						_dispatcher.Config.SmtpPort,
						_dispatcher.Config.SmtpDomain,
						_dispatcher.Config.SmtpFrom,
						_dispatcher.Config.SmtpTo);

					System.Net.Mail.MailMessage mail = new System.Net.Mail.MailMessage(
						_dispatcher.Config.SmtpFrom,
						_dispatcher.Config.SmtpTo);

					mail.Body = string.Format("{0}\n\n{1}", subject, bodyText);

					if (failed)
					{
						mail.Subject = LanguageBundle.GetString(
							"ImportWorker.FailedSubject");
					}
					else
					{
						mail.Subject = LanguageBundle.GetString(
							"ImportWorker.SucceededSubject");
					}

					// Use default network credentials as default.
					System.Net.NetworkCredential credentials =
						System.Net.CredentialCache.DefaultNetworkCredentials;

					// If a username is set.
					if (!string.IsNullOrEmpty(_dispatcher.Config.SmtpUsername))
					{
						// When a username is set, explicit credentials replace the default ones,
						// and the domain is applied only in this case.
						credentials = new System.Net.NetworkCredential(
							_dispatcher.Config.SmtpUsername,
							_dispatcher.Config.SmtpPassword);

						if (!string.IsNullOrEmpty(_dispatcher.Config.SmtpDomain))
						{
							credentials.Domain = _dispatcher.Config.SmtpDomain;
						}
					}

					System.Net.Mail.SmtpClient client =
						new System.Net.Mail.SmtpClient(
							_dispatcher.Config.SmtpServer);

					client.Credentials = credentials;

					// A port of zero or less leaves the SmtpClient's default port in place.
					if (_dispatcher.Config.SmtpPort > 0)
					{
						client.Port = _dispatcher.Config.SmtpPort;
					}

					try
					{
						client.Send(mail);
					}
					finally
					{
						client.Dispose();
						mail.Dispose();
					}
				}
				else
				{
					_log.Info("Notification e-mails are not enabled.");
				}
			}
			catch (Exception e)
			{
				_log.ErrorFormat("The method SendReportMail failed.\n{0}",
					e.Message);
			}
		}
		/// <summary>
		/// Builds one file's section of the mail. It starts with a success or failure line (with
		/// the error message on failure), then the total, company and person row counts, then the
		/// added, updated and unregistered counts for companies and for persons. If a text lookup
		/// throws, the error is logged and the text built so far is returned.
		/// </summary>
		private string ToMailBody(FileInfo file, ImportFileWorker worker,
			Exception exception)
		{
			string mailBody = string.Empty;

			try
			{
				if (exception != null)
				{
					mailBody += LanguageBundle.GetString(
						"ImportWorker.FileImportFailed", file.Name);

					mailBody += LanguageBundle.GetString(
						"ImportWorker.ErrorMessage", exception.Message);
				}
				else
				{
					mailBody += LanguageBundle.GetString(
						"ImportWorker.FileImportSucceeded", file.Name);
				}

				// Row count total.
				mailBody += LanguageBundle.GetString(
					"ImportWorker.RowCount",
					ToString(worker.DataCount));

				// Row count company.
				mailBody += LanguageBundle.GetString(
					"ImportWorker.RowCountCompany",
					ToString(worker.DataCompanyCount));

				// Row count person.
				mailBody += LanguageBundle.GetString(
					"ImportWorker.RowCountPerson",
					ToString(worker.DataPersonCount));

				mailBody += string.Format("\n{0}",
					LanguageBundle.GetString("ImportWorker.CompanyHeader"));

				mailBody += LanguageBundle.GetString(
					"ImportWorker.AddedCount",
					ToString(worker.AddedCompanyCount));

				mailBody += LanguageBundle.GetString(
					"ImportWorker.UpdatedCount",
					ToString(worker.UpdatedCompanyCount));

				mailBody += LanguageBundle.GetString(
					"ImportWorker.UnregisteredCount",
					ToString(worker.UnregisteredCompanyCount));

				mailBody += string.Format("\n{0}",
					LanguageBundle.GetString("ImportWorker.PersonHeader"));

				mailBody += LanguageBundle.GetString(
					"ImportWorker.AddedCount",
					ToString(worker.AddedPersonCount));

				mailBody += LanguageBundle.GetString(
					"ImportWorker.UpdatedCount",
					ToString(worker.UpdatedPersonCount));

				mailBody += LanguageBundle.GetString(
					"ImportWorker.UnregisteredCount",
					ToString(worker.UnregisteredPersonCount));
			}
			catch (Exception e)
			{
				_log.ErrorFormat("The method ToMailBody failed.\n{0}", e.Message);
			}

			return mailBody;
		}

		/// <summary>
		/// Formats counts for the mail. Values of 1000 and above get group separators from the
		/// current culture, so 1234567 becomes 1,234,567 under en-US. Smaller values, including all
		/// negatives, are plain digits: -5000 stays -5000.
		/// </summary>
		private string ToString(int value)
		{
			if (value < 1000)
			{
				return value.ToString();
			}

			return string.Format("{0:#,0}", value);
		}

		// Member variables.
		private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(
			MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Written by RequestAbort and read by Work between steps. Volatile makes a write from
		/// another thread visible to the loop.
		/// </summary>
		private volatile bool _abort = false;
		private IImportDispatcher _dispatcher;
		private int _workCount;
		private int _workIndex;
		/// <summary>
		/// Null in silent mode; FileWorker_TaskReport uses this to choose between logging and
		/// interface reports.
		/// </summary>
		private NewFileItem _workItem = null;
		private ImportFileWorker _fileWorker;
		private SortedList<string, NewFileItem> _workFiles;
		private SortedList<string, FileInfo> _silentFiles;
		/// <summary>
		/// Set at the start of WorkSilent and shown in the mail header.
		/// </summary>
		private DateTime _workStartTime = DateTime.MinValue;
	}
}
