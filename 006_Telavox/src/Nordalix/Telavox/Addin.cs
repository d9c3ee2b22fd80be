/*
 * Connects a dialer add-in to the host application. OnConnection keeps the host object, registers
 * this instance as the add-in object, builds the logger, settings and API client, and then runs
 * Startup on a background thread. When the host asks to dial, Dial first makes sure the client is
 * authenticated, trying saved credentials and then a login form as often as needed, and then
 * places the call. Every failure is shown in a warning dialog. OnBeforeConfigure adds an options
 * tab, and a confirmed logout there clears both the client's credentials and the saved ones.
 */
using Lime;
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Extensibility;
using System.ComponentModel;
using Nordalix.Logger;
using Nordalix.Logger.Extensions;
using Telavox.Utils;

namespace Nordalix.Telavox
{
    /// <summary>
    /// The main addin 
    /// </summary>
    ///
    [ComVisible(true)]
    [ProgId("LimeTelavox.Addin")]
    [Guid("1B23F6E9-9638-485F-84E3-81C66FF46037")]
    public partial class Addin : IDTExtensibility2, IDialer
    {
        private const string ApiUrl = "https://builds.vendor.example/";
        private const string AddinTitle = "Telavox Integration";

        /// <summary>
        /// These fields are assigned in OnConnection, and the other methods use them without null
        /// checks.
        /// </summary>
        private ILogger _logger;
        private Lime.Application _application;
        private TelavoxApi _api;
        private TelavoxSettings _settings;

        /// <summary>
        /// Adds the Telavox tab to the options pages.
        /// </summary>
        /// <param name="pages"></param>
        /// <param name="cancel"></param>
        protected void OnBeforeConfigure(PropertyPages pages, 
                                         ref bool cancel)
        {

            // A new tab is built on each configure call; it reads the current mobile setting in
            // its constructor, and its LogoutConfirmed event is routed to OnLogoutButtonPressed.
            var page = new TelavoxTab(_settings);
            page.LogoutConfirmed += OnLogoutButtonPressed;
            pages.Add(page);
            _logger.Log("Added Telavox tab");
        }

        /// <summary>
        /// Not really used (OnAddInsUpdate is not called from the host). 
        /// </summary>
        /// <param name="custom"></param>
        public void OnAddInsUpdate(ref Array custom)
        {
        }

        /// <summary>
        /// Releases the host application interface when the host shuts down.
        /// </summary>
        /// <param name="custom"></param>
        public void OnBeginShutdown(ref Array custom)
        {
            // Release the Lime application interface in order for it to
            // be properly dispolsed and released by the GC.
            if (_application != null)
            {
                _updateHandler?.Stop();

                // Clearing the field after the release makes a second shutdown call skip this
                // whole block. Only a COM object has a reference to release.
                if (Marshal.IsComObject(_application)) Marshal.ReleaseComObject(_application);
                _application = null;

                // If we encounter an exception in the Finalizer-thread when calling Application.Quit,
                // then lime remains open (as a process) after quitting it.
                GC.Collect();
                // The first collection queues finalizers for unreachable wrappers, the wait runs
                // them, and the second collection reclaims what they released.
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }

            _logger.Log("OnBeginShutdown: shutting down");
        }

        /// <summary>
        /// Called when the addin connects, i.e when the host starts. 
        /// </summary>
        /// <param name="Application"></param>
        /// <param name="ConnectMode"></param>
        /// <param name="AddInInst"></param>
        /// <param name="custom"></param>
        public void OnConnection(object Application,
                                 ext_ConnectMode ConnectMode, 
                                 object AddInInst, 
                                 ref Array custom)
        {
            try
            {
                // The cast throws for any other type, and the catch below handles it.
                _application = (Lime.Application)Application;
                ((dynamic)AddInInst).Object = this;
                _logger = ((ILoggerFactory)_application.LoggerFactory).CreateLogger("General", "TelaVoxAddin");
                LoggerHelper.HookDomainUnhandledExceptionLogging();

                _logger.Log("OnConnection: addin initializing");

                // Settings must exist before the API client, which receives them in its
                // constructor.
                _settings = new TelavoxSettings(_application);
                _api = new TelavoxApi(_logger, _settings);

                _application.SplashMessage("LimeTelavox.Addin");

                // Startup runs on a worker thread, so OnConnection returns without waiting for it,
                // and this try block does not cover it.
                var worker = new BackgroundWorker();
                worker.DoWork += (sender, args) => Startup();
                worker.RunWorkerAsync();
            }
            catch (Exception e)
            {
                // The logger may still be null if the failure happened before it was created.
                _logger?.LogException(e, "Error during OnConnection startup");
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Called. when the host disconnects. 
        /// </summary>
        /// <param name="RemoveMode"></param>
        /// <param name="custom"></param>
        public void OnDisconnection(ext_DisconnectMode RemoveMode, 
                                    ref Array custom)
        {
        }

        /// <summary>
        /// Not really used (OnStartupComplete is not called from the host). 
        /// </summary>
        /// <param name="custom"></param>
        public void OnStartupComplete(ref Array custom)
        {
        }

        /// <summary>
        /// Copies the saved credentials into the API client and logs in only when a password was
        /// saved. A saved username without a password is still copied, so the login form that Dial
        /// opens next is prefilled with it. Decoding or decryption errors from LoadCredentials are
        /// not caught here.
        /// </summary>
        private void AttemptLoginUsingStoredCredentials()
        {
            var credentialStore = new CredentialStore();
            credentialStore.LoadCredentials(_application);

            if (!string.IsNullOrEmpty(credentialStore.Username))
            {
                _api.Username = credentialStore.Username;
            }
            
            if (!string.IsNullOrEmpty(credentialStore.Password))
            {
                _api.SetPassword(credentialStore.Password);
                _logger.Log("Using username and password from credential store, attempting login.");
                DoLogin();
            }
        }

        /// <summary>
        /// Blocks until the login task ends and turns every failure into a warning dialog instead
        /// of rethrowing, so callers must check IsAuthenticated afterwards. Wait wraps task
        /// failures in AggregateException, whose inner messages are listed in the dialog.
        /// </summary>
        private void DoLogin()
        {
            try
            {
                _api.Login().Wait();
            }
            catch (TelavoxApiException e)
            {
                _logger.LogException(e);
                MessageBox.Show(
                    e.Message,
                    AddinTitle,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning
                );
            }
            catch (AggregateException aggregateException)
            {
                _logger.LogException(aggregateException);
                MessageBox.Show(
                    aggregateException.ConcatInnerExceptionMessages(),
                    AddinTitle,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning
                );
            }
            catch (Exception e)
            {
                _logger.LogException(e, "Unknown error during login.");
                MessageBox.Show(
                    "Unexpected error, check your network connection:\n\n" +
                    e.ConcatInnerExceptionMessages(),
                    AddinTitle,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning
                );
            }
        }

        /// <summary>
        /// Returns false when the form is closed without OK, leaving the client and the store
        /// unchanged. Otherwise the username is always saved, but the password only if
        /// RememberCredentials is set; leaving it unset writes an empty password and erases any
        /// saved one. The client always gets the typed password for the login that follows.
        /// </summary>
        private bool ShowLoginDialog()
        {
            using (var loginForm = new LoginForm())
            {
                loginForm.Username = _api.Username;

                if (loginForm.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return false;
                }

                var credentialStore = new CredentialStore()
                {
                    Username = loginForm.Username,
                    Password = loginForm.RememberCredentials ? loginForm.Password : string.Empty,
                };
            
                credentialStore.StoreCredentials(_application);

                _api.Username = loginForm.Username;
                _api.SetPassword(loginForm.Password);

                return true;
            }
        }

        /// <summary>
        /// Overwriting the saved credentials with empty strings means a later attempt with saved
        /// credentials finds no password and skips login.
        /// </summary>
        protected void OnLogoutButtonPressed(object sender, EventArgs e)
        {
            _api.Username = null;
            _api.SetPassword(null);
            new CredentialStore { Username = string.Empty, Password = string.Empty }.StoreCredentials(_application);
            _logger.Log("Logout button in pane pressed");
        }

///
/// Lime's call to us..
///
        public void Dial(string number)
        {
            _logger.Log("Dialing number");

            // Saved credentials are tried only once per call; if they are missing or fail, the
            // loop below takes over.
            if (!_api.IsAuthenticated())
            {
                _logger.Log("Dial: not authenticated, performing login.");
                AttemptLoginUsingStoredCredentials();
            }

            // A failed login shows a warning and the form opens again, so the loop ends only on
            // success or cancel; a wrong password followed by the right one takes two passes
            // before the call is placed.
            while (!_api.IsAuthenticated())
            {
                _logger.Log("Dial: not authenticated, showing login dialog.");
                bool performLogin = ShowLoginDialog();
                if (!performLogin)
                {
                    _logger.Log("Dial: login canceled");
                    return;
                }
                DoLogin();
            }
            
            try
            {
                // Blocks until the dial request completes; failures are shown the same way as in
                // DoLogin and are not rethrown to the host.
                _api.Dial(number, true).Wait();
                _logger.Log("Dial: done");
            }
            catch (TelavoxApiException e)
            {
                _logger.LogException(e);
                MessageBox.Show(
                    e.Message,
                    AddinTitle,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning
                );
            }
            catch (AggregateException aggregateException)
            {
                _logger.LogException(aggregateException);
                MessageBox.Show(
                    aggregateException.ConcatInnerExceptionMessages(),
                    AddinTitle,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning
                );
            }
            catch (Exception e)
            {
                _logger.LogException(e, "Unexpected exception");
                MessageBox.Show(
                    "Unexpected error, check your network connection:\n\n" +
                    e.ConcatInnerExceptionMessages(),
                    AddinTitle,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning
                );
            }
        }
    }

    public static class ExceptionExtensions
    {
        /// <summary>
        /// Joins the message of the exception and of each InnerException below it, one per line;
        /// for example, three nested exceptions give three lines. For an AggregateException only
        /// its first inner exception's chain is followed.
        /// </summary>
        public static string ConcatInnerExceptionMessages(this Exception exception)
        {
            Exception exceptionToPrint = exception;
            var stringBuilder = new System.Text.StringBuilder();

            while (exceptionToPrint != null)
            {
                stringBuilder.AppendLine(exceptionToPrint.Message);
                exceptionToPrint = exceptionToPrint.InnerException;
            }

            return stringBuilder.ToString();
        }
    }

    /// <summary>
    /// The UserControl for the tab in the options pane. 
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class TelavoxTab : UserControl, IPropPage
    {
        /// <summary>
        /// Stores the last persisted value of the checkbox, for comparison when persisting in Apply().
        /// </summary>
        private bool _callUsingMobile;
        private TelavoxSettings _settings;

        private IContainer components;
        private Button LogoutButton;
        private CheckBox UseMobile;
        private ToolTip TooltipLogout;

        /// <summary>
        /// Reads the stored flag once into _callUsingMobile, which Apply compares against. The
        /// texts are set after InitializeComponent so that localized strings replace the resource
        /// defaults, and AutoSize lets the controls grow to fit them.
        /// </summary>
        public TelavoxTab(TelavoxSettings settings)
        {
            InitializeComponent();
            _settings = settings;
            _callUsingMobile = _settings.UseMobileCallouts;
            UseMobile.Checked = _callUsingMobile;
            UseMobile.AutoSize = true;
            LogoutButton.AutoSize = true;

            TooltipLogout.SetToolTip(LogoutButton, AddinLocalizer.LoadString("Tooltip.Logout"));

            LogoutButton.Text = AddinLocalizer.LoadString("Button.Logout");
            UseMobile.Text = AddinLocalizer.LoadString("Checkbox.UseMobile");
        }

        public string Caption
        {
            get { return AddinLocalizer.LoadString("Addin.Name"); }
        }

        public string Description
        {
            get { return (AddinLocalizer.LoadString("Addin.OptionsDescription")); }
        }

        /// <summary>
        /// Dirty always reports false, and Activate, Cancel and Deactivate do nothing, so changes
        /// are written only when the host calls Apply.
        /// </summary>
        public bool Dirty
        {
            get { return false; }
        }

        public object Icon
        {
            get { return null; }
        }

        public void Activate()
        {
        }

        /// <summary>
        /// Writes only when the checkbox differs from the value last read or written, so checking
        /// and then unchecking before Apply writes nothing.
        /// </summary>
        public void Apply()
        {
            if (_callUsingMobile != UseMobile.Checked)
            {
                _settings.UseMobileCallouts = UseMobile.Checked;
                _callUsingMobile = UseMobile.Checked;
            }
        }

        public void Cancel()
        {
        }

        public void Deactivate()
        {
        }

        private void UseMobile_checkedChanged(object sender, EventArgs e)
        {
        }

        private void Telavox_load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// LogoutConfirmed is raised only on Yes, and the null-conditional call covers a tab with
        /// no subscriber; the tab itself clears nothing.
        /// </summary>
        private void LogoutButton_click(object sender, EventArgs e)
        {
            if (MessageBox.Show(
                AddinLocalizer.LoadString("Dialog.ConfirmLogout"),  
                AddinLocalizer.LoadString("Addin.Name"), 
                MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
            {
                LogoutConfirmed?.Invoke(this, e);
            }
        }

        public event EventHandler LogoutConfirmed;

        /// <summary>
        /// Disposing components also disposes the ToolTip, which was created inside that container.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// ApplyResources sets the first layout and texts from the form's resources, before the
        /// constructor replaces the texts.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TelavoxTab));
            this.LogoutButton = new System.Windows.Forms.Button();
            this.UseMobile = new System.Windows.Forms.CheckBox();
            this.TooltipLogout = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // LogoutButton
            // 
            resources.ApplyResources(this.LogoutButton, "LogoutButton");
            this.LogoutButton.Name = "LogoutButton";
            this.LogoutButton.UseVisualStyleBackColor = true;
            this.LogoutButton.Click += new System.EventHandler(this.LogoutButton_click);
            // 
            // UseMobile
            // 
            resources.ApplyResources(this.UseMobile, "UseMobile");
            this.UseMobile.Name = "UseMobile";
            this.UseMobile.UseVisualStyleBackColor = true;
            this.UseMobile.CheckedChanged += new System.EventHandler(this.UseMobile_checkedChanged);
            // 
            // TelavoxTab
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.UseMobile);
            this.Controls.Add(this.LogoutButton);
            this.ForeColor = System.Drawing.SystemColors.ControlText;
            this.Name = "TelavoxTab";
            this.Load += new System.EventHandler(this.Telavox_load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
