/*
 * Entry points that a host client calls to run export, interactive or silent import, one-by-one
 * search and unsubscribe. Each public method first calls a SetupConnection overload, which checks
 * the dispatcher, confirms that two COM components can be created and copies the client's
 * language, log, settings and theme into static holders. Only then does it validate and open the
 * matching dialog. Errors are logged and shown in a message box, except in ImportSilent, which
 * only logs them. The Quit event is raised only by the import paths, once the import window closes
 * or the work ends.
 */
using System;
using System.IO;
using System.Windows;
using System.Reflection;
using System.Collections.Generic;
using Nordalix.Satsuma.Client;
using Nordalix.Satsuma.Gui;
using Nordalix.Satsuma.Search;
using Nordalix.Satsuma.Utility;
using Nordalix.Satsuma.Utility.Core;
using Nordalix.Satsuma.Par.Export;
using Nordalix.Satsuma.Par.Core.Import;

namespace Nordalix.Satsuma.Par
{
	/// <summary>
	/// Holds only the open import dialog between calls; every other method works from the
	/// dispatcher it is given.
	/// </summary>
	public class Connection
	{
		static readonly log4net.ILog _log = log4net.LogManager.GetLogger
		(
			MethodBase.GetCurrentMethod().DeclaringType
		);

		/// <summary>
		/// Raised when the modeless import dialog closes, when Import fails, and always at the end
		/// of ImportSilent; the other entry points never raise it.
		/// </summary>
		public EventHandler Quit;

		/// <summary>
		/// Kept in a field because Import returns while the dialog is still open.
		/// </summary>
		private ImportDialog _importDialog;

		public Connection()
		{
		}

		private void Dialog_Closed(object sender, EventArgs e)
		{
			if (this.Quit != null)
			{
				this.Quit(this, null);
			}
		}

		/// <summary>
		/// Rejects a dispatcher that lacks a client or a config, then does the shared client setup.
		/// </summary>
		private void SetupConnection(IParDispatcher dispatcher)
		{
			if (dispatcher == null)
				throw new System.Exception("The [dispatcher] parameter cannot be null.");

			if (dispatcher.Client == null)
				throw new System.Exception("The dispatcher must provide a [IClient] object.");

			if (dispatcher.Config == null)
				throw new System.Exception("The dispatcher must provide a [ParConfig] object.");

			SetupConnection(dispatcher.Client);
		}

		private void SetupConnection(Nordalix.Satsuma.Client.IExportDispatcher dispatcher)
		{
			if (dispatcher == null)
				throw new System.Exception("The [dispatcher] parameter cannot be null.");

			if (dispatcher.Client == null)
				throw new System.Exception("The dispatcher must provide a [IClient] object.");

			// The later cast to ParConfig in Export relies on this type check having passed.
			if (!(dispatcher.Client.Config is ParConfig))
				throw new System.Exception("The dispatcher must provide a [ParConfig] object.");

			SetupConnection(dispatcher.Client);
		}

		/// <summary>
		/// Fails with an exception when either COM ProgID cannot be created; the created objects
		/// are not kept, so this only checks that they are available.
		/// </summary>
		private void SetupConnection(Nordalix.Satsuma.Client.IClient client)
		{
			// Check access to COMPONENTS
			object BELLEVANScript = null;
			try
			{
				Type comType = Type.GetTypeFromProgID("LLVBSX01.Extensions");
				BELLEVANScript = Activator.CreateInstance(comType); 
			}
			catch
			{
			}
			finally
			{
				// The empty catch swallows lookup or creation errors, and this check in finally
				// turns any of them into one exception with a readable message.
				if (BELLEVANScript == null)
					throw new System.Exception("Failed to create an object of type [LLVBSX01.Extensions].");
			}

			object BELLEVANExtensions = null;
			try
			{
				Type comType = Type.GetTypeFromProgID("BELLEVAN.Script");
				BELLEVANExtensions = Activator.CreateInstance(comType);
			}
			catch
			{
			}
			finally
			{
				if (BELLEVANExtensions == null)
					throw new System.Exception("Failed to create an object of type [BELLEVAN.Script].");
			}

			// These are process-wide statics, so each call overwrites them with the latest
			// client's values.
			LanguageBundle.Initialize(client.Language);
			ClientLog.Log = client.Log;
			ClientSettings.Settings = client.Settings;
			Nordalix.Satsuma.Utility.Core.Themes.Theme = client.Theme;
		}

		public void Export(Nordalix.Satsuma.Client.IExportDispatcher dispatcher)
		{
			try
			{
				SetupConnection(dispatcher);

				// A dispatcher already marked as validated skips the validator, so validation runs
				// at most once per dispatcher unless something resets the flag.
				if (!dispatcher.Validated)
				{
					Nordalix.Satsuma.Client.Validator validator = dispatcher.Validator;
					if (validator.ErrorCount > 0)
					{
						Nordalix.Satsuma.Gui.ValidatorDialog dialog = new Nordalix.Satsuma.Gui.ValidatorDialog(dispatcher.Client, validator.Items);

						// When the client cannot set the wait cursor itself, it is set on the
						// dialog instead.
						if (!dispatcher.Client.SetCursor(System.Windows.Input.Cursors.Wait))
							dialog.Cursor = System.Windows.Input.Cursors.Wait;

						dialog.ShowDialog();
					}
					else
						dispatcher.Validated = true;
				}

				// Checked again after the validator dialog, so the export dialog opens only if
				// Validated is true by then.
				if (dispatcher.Validated)
				{
					// Initialize the client library
					Satsuma.Utility.Script.Initialize(((ParConfig)dispatcher.Client.Config).FileName);

					Nordalix.Satsuma.Par.Export.ExportDialog dialog = new Nordalix.Satsuma.Par.Export.ExportDialog(dispatcher);
					dialog.ShowDialog();
				}
			}
			catch (System.Exception exc)
			{
				if (dispatcher != null)
				{
					if (dispatcher.Client != null)
					{
						// Puts the cursor back to the arrow, because a failure may leave the wait
						// cursor set.
						dispatcher.Client.SetCursor(System.Windows.Input.Cursors.Arrow);
					}
				}

				_log.Error("Connection.Export", exc);
				System.Windows.Forms.MessageBox.Show(exc.Message, LanguageBundle.GetString("Application.Export"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
			}
		}

		public void Import(IImportDispatcher dispatcher)
		{
			try
			{
				SetupConnection(dispatcher);
				_importDialog = new ImportDialog(dispatcher);
				_importDialog.Closed += new EventHandler(Dialog_Closed);
				// Shown modelessly; Quit fires from Dialog_Closed once the user closes the window.
				_importDialog.Show();
			}
			catch (System.Exception exc)
			{
				_log.Error("", exc);
				System.Windows.Forms.MessageBox.Show(exc.Message, dispatcher.Client.ClientName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
				if (this.Quit != null)
				{
					this.Quit(this, null);
				}
			}
		}

		public void ImportSilent(IImportDispatcher dispatcher)
		{
			try
			{
				SetupConnection(dispatcher);

				// The database is opened only if needed, because this path has no dialog to do it.
				if (!dispatcher.Database.IsOpen)
					dispatcher.Database.Open();
				_log.InfoFormat("Connected to the database '{0}'.", dispatcher.Database.DisplayName);

				// If we haven't done this check before, do it
				if (!dispatcher.Validated)
				{
					Nordalix.Satsuma.Client.Validator validator = dispatcher.Validator;
					// Warnings alone still count as validated; only errors block the import.
					dispatcher.Validated = validator.ErrorCount == 0;
					if (validator.Items.Count > 0)
					{
						foreach (Nordalix.Satsuma.Client.ValidationItem item in validator.Items)
						{
							if (item.IsError)
								_log.ErrorFormat("Validation Error: {0}", item.Message);
							else
								_log.ErrorFormat("Validation Warning: {0}", item.Message);
						}
					}
				}

				// Only import if dispatcher is validated and basic settings
				// exist for an import
				if (dispatcher.Validated && !string.IsNullOrEmpty(dispatcher.ImportFolder) && Directory.Exists(dispatcher.ImportFolder))
				{
					_log.InfoFormat("Checking for new import files.");
					SortedList<string, FileInfo> files = new SortedList<string, FileInfo>();
					DirectoryInfo dirInfo = new DirectoryInfo(dispatcher.ImportFolder);
					foreach (FileInfo info in dirInfo.GetFiles("*.txt"))
					{
						// Keeps only files whose extension is exactly .txt, in any case, because
						// the search pattern alone can also match longer extensions.
						if (string.Compare(info.Extension, ".txt", true) == 0)
						{
							// A key such as "<timestamp> - a.txt" sorts as text in the same order
							// as time, because the timestamp is zero-padded year-first. The
							// SortedList therefore hands files to the worker oldest first, with
							// the file name breaking ties.
							string key = string.Format("{0} - {1}",  info.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss"), info.Name);
							if (!files.ContainsKey(key))
								files.Add(key, info);
						}
					}

					// Perform the import, if there are files to import
					if (files.Count > 0)
					{
						var worker = new ImportWorker(dispatcher, files);
						worker.WorkSilent();
					}
					else
					{
						_log.InfoFormat("Found no new files to import.");
					}
				}
			}
			catch (System.Exception exc)
			{
				// Errors are only logged, with no message box, so an unattended run never waits
				// for a user.
				_log.Error("ImportConnection.RunSilent", exc);
			}
			finally
			{
				// Runs on success and on failure, so the host is always told the silent import is
				// done.
				if (Quit != null)
				{
					Quit(this, null);
				}
			}
		}

		/// <summary>
		/// Returns true only when the search dialog closes with a true result; validation errors or
		/// exceptions give false.
		/// </summary>
		public bool OneByOneSearch(IOneByOneDispatcher dispatcher)
		{
			bool result = false;

			try
			{
				SetupConnection(dispatcher);

				if (!dispatcher.Validated)
				{
					Nordalix.Satsuma.Client.Validator validator = dispatcher.Validator;
					if (validator.ErrorCount > 0)
					{
						Nordalix.Satsuma.Gui.ValidatorDialog dialog = new Nordalix.Satsuma.Gui.ValidatorDialog(dispatcher.Client, validator.Items);

						if (!dispatcher.Client.SetCursor(System.Windows.Input.Cursors.Wait))
							dialog.Cursor = System.Windows.Input.Cursors.Wait;

						dialog.ShowDialog();
					}
					else
						dispatcher.Validated = true;
				}

				if (dispatcher.Validated)
				{
					// Initialize the client library
					Satsuma.Utility.Script.Initialize(dispatcher.Config.FileName);

					Nordalix.Satsuma.Search.SearchDialog dialog = new Nordalix.Satsuma.Search.SearchDialog(new OneByOneStore(dispatcher));
					if (!dispatcher.Client.SetCursor(System.Windows.Input.Cursors.Wait))
						dialog.Cursor = System.Windows.Input.Cursors.Wait;

					if (dialog.ShowDialog().GetValueOrDefault(false))
						result = true;
				}
			}
			catch (System.Exception exc)
			{
				// The script library is released on any failure, including one that happens before
				// Initialize is reached.
				Satsuma.Utility.Script.Release();
				if (dispatcher != null)
				{
					if (dispatcher.Client != null)
						dispatcher.Client.SetCursor(System.Windows.Input.Cursors.Arrow);
				}
				
                _log.Error("Connection.Search", exc);
				System.Windows.Forms.MessageBox.Show(exc.Message, LanguageBundle.GetString("Application.OneByOne"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
			}

			return result;
		}

		/// <summary>
		/// Unlike the other dialog paths, this opens the unsubscribe dialog without running the
		/// validator, and returns true only on a true dialog result.
		/// </summary>
		public bool Unsubscribe(IUnsubscribeDispatcher dispatcher)
		{
			bool result = false;

			try
			{
				SetupConnection(dispatcher);

				UnsubscriberDialog dialog = new UnsubscriberDialog(dispatcher);

				if (!dispatcher.Client.SetCursor(System.Windows.Input.Cursors.Wait))
					dialog.Cursor = System.Windows.Input.Cursors.Wait;

				if (dialog.ShowDialog().GetValueOrDefault(false))
					result = true;
			}
			catch (System.Exception exc)
			{
				if (dispatcher != null)
				{
					if (dispatcher.Client != null)
						dispatcher.Client.SetCursor(System.Windows.Input.Cursors.Arrow);
				}

				_log.Error("OneByOneConnection.Unsubscribe", exc);
				System.Windows.Forms.MessageBox.Show(exc.Message, LanguageBundle.GetString("Application.OneByOne"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
			}

			return result;
		}
	}
}
