/*
 * Each test drives the add-in through a fresh host object the way the host itself would. A new API
 * server listens on a free loopback port, and a temporary settings file points both URLs at it.
 * The add-in is connected and the test waits for its startup. Tests then save credentials and dial
 * on a side thread, and check the server's recorded calls and logins, the logger's lines, and
 * non-public add-in fields read by reflection. Dispose shuts the add-in down unless a test already
 * did, then stops the server and deletes the settings file.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Nordalix.Stubs;
using Nordalix.Tests.Logger;
using TelavoxHost;
using Xunit;

namespace Nordalix.Tests.Telavox
{
	public static class Loopback
	{
		/// <summary>
		/// Binding to port 0 lets the operating system pick an unused port; the listener is stopped
		/// at once so the port can be handed to another server.
		/// </summary>
		public static int FreePort()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}
	}

	/// <summary>The add-in as the host runs it (created by ProgId, called late-bound), against the Telavox API stand-in.</summary>
	public class TelavoxAddinTests : IDisposable
	{
		private readonly TelavoxApiServer _api;
		private readonly RecordingLogger _log = new RecordingLogger();
		private readonly string _settingsFile = Path.GetTempFileName();
		private readonly HostApplication _host;
		private readonly dynamic _addin;
		/// <summary>
		/// Set by a test that shuts the add-in down itself, so Dispose does not shut it down a
		/// second time.
		/// </summary>
		private bool _shutDown;

		public TelavoxAddinTests()
		{
			var port = Loopback.FreePort();
			_api = new TelavoxApiServer(port, "alice", "secret");
			// Both keys name the same server, so page and API requests all reach the one that
			// records calls and logins.
			File.WriteAllLines(_settingsFile, new[] { "TelavoxAddin.BaseUrl=http://127.0.0.1:" + port, "TelavoxAddin.ApiUrl=http://127.0.0.1:" + port + "/" });
			_host = new HostApplication(_settingsFile) { LoggerFactory = _log };
			_addin = _host.Connect();
			Assert.True(_host.WaitForStartup());
		}

		public void Dispose()
		{
			if (!_shutDown)
				HostApplication.Shutdown(_addin);
			_api.Dispose();
			File.Delete(_settingsFile);
		}

		[Fact]
		public void ConnectLogsAndShowsTheSplash()
		{
			Assert.Contains("INFO OnConnection: addin initializing", _log.Lines);
			Assert.Equal("LimeTelavox.Addin", _host.Splash);
		}

		[Fact]
		public void DialWithRememberedPasswordLogsInAndPlacesTheCall()
		{
			RememberCredentials("alice", "secret");
			var saved = (string)_host.Settings.Item("TelavoxAddin").Read("Password", "");
			// The password is kept as Base64 of bytes protected for the current Windows user;
			// unprotecting and decoding them as UTF-8 must give back the plain text.
			Assert.Equal("secret", Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(saved), null, DataProtectionScope.CurrentUser)));

			Dial("+46 70-123 45 67");

			// The number reaches the server normalized, for example "+46 70-123 45 67" becomes
			// "0046701234567" with the plus turned into 00 and spaces and dashes dropped; one dial
			// needs exactly one login.
			Assert.Equal(new[] { "0046701234567 onlycallmobile=False" }, _api.Calls);
			Assert.Equal(1, _api.Logins);
		}

		[Fact]
		public void OptionsTabIsTranslatedAndItsChoicesReachTheNextDial()
		{
			var page = (UserControl)Assert.Single(_host.Configure());
			Assert.Equal("Telavox", ((dynamic)page).Caption);
			var useMobile = page.Controls.OfType<CheckBox>().Single();
			Assert.Equal("Call using my mobile phone", useMobile.Text);

			// Only Apply saves the ticked box, after which the next dial sends
			// onlycallmobile=True; a number without a plus goes through unchanged.
			useMobile.Checked = true;
			((dynamic)page).Apply();
			RememberCredentials("alice", "secret");
			Dial("0701234567");
			Assert.Equal(new[] { "0701234567 onlycallmobile=True" }, _api.Calls);

			// What the tab raises when the user confirms the logout with Yes.
			var logoutConfirmed = (EventHandler)page.GetType().GetField("LogoutConfirmed", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page);
			logoutConfirmed(page, EventArgs.Empty);
			var section = _host.Settings.Item("TelavoxAddin");
			// The "none" default tells a missing key from one that logout overwrote with an empty
			// string.
			Assert.Equal("", section.Read("Username", "none"));
			Assert.Equal("", section.Read("Password", "none"));
			Assert.False(((dynamic)Field("_api")).IsAuthenticated());
		}

		[Fact]
		public void ShutdownReleasesTheHostAndLogs()
		{
			HostApplication.Shutdown(_addin);
			_shutDown = true;

			// Shutdown drops the add-in's reference to the host, and its shutdown message must be
			// the final log line.
			Assert.Null(Field("_application"));
			Assert.Equal("INFO OnBeginShutdown: shutting down", _log.Lines.Last());
		}

		[Fact]
		public void ShutdownRightAfterConnectingStopsTheUpdateCheck()
		{
			var host = new HostClosedAtStart(_settingsFile) { LoggerFactory = _log };
			object addin = host.Connect();
			Assert.True(host.WaitForStartup());

			object updateHandler = addin.GetType().GetField("_updateHandler", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(addin);
			Assert.NotNull(updateHandler);
			// The update handler was created, but its background thread never started because the
			// host closed during startup.
			Assert.Null(updateHandler.GetType().GetField("_backgroundThread", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(updateHandler));
		}

		/// <summary>A host closed as soon as it takes the add-in's subscription to BeforeConfigure as the end of its start.</summary>
		private class HostClosedAtStart : HostApplication
		{
			public HostClosedAtStart(string settingsFile) : base(settingsFile)
			{
			}

			/// <summary>
			/// The add-in is shut down before its handler is registered, so shutdown lands while
			/// Connect is still running.
			/// </summary>
			public override void add_BeforeConfigure(Delegate handler)
			{
				Shutdown(handler.Target);
				base.add_BeforeConfigure(handler);
			}
		}

		[Fact]
		public void DialAfterTheSessionEndedLogsInAgainAndRetriesOnce()
		{
			RememberCredentials("alice", "secret");
			Dial("123");
			// With the server's sessions ended, the second dial fails authentication, logs in
			// again and retries once, giving two logins and both calls.
			_api.EndSessions();
			Dial("456");

			Assert.Equal(new[] { "123 onlycallmobile=False", "456 onlycallmobile=False" }, _api.Calls);
			Assert.Equal(2, _api.Logins);
			Assert.Contains("INFO Dial: Authentication failed, retrying...", _log.Lines);
		}

		[Fact]
		public void LoginFailsOnAWrongPasswordAndOnAReplyOtherThanOk()
		{
			dynamic api = Field("_api");
			api.Username = "alice";
			api.SetPassword("wrong");
			Task login = api.Login();
			// Waiting on the task wraps the failure in an AggregateException, so the add-in's own
			// message is the inner exception.
			var e = Assert.Throws<AggregateException>(() => login.Wait());
			Assert.Equal("Authentication with Telavox Flow failed. Please check your username and password.", e.InnerException.Message);
			Assert.False(api.IsAuthenticated());
			// A rejected login also clears the password held by the API object.
			Assert.Equal(0, api.Password.Length);

			using (var other = new HttpListener())
			{
				var port = Loopback.FreePort();
				other.Prefixes.Add("http://127.0.0.1:" + port + "/");
				other.Start();
				// This one-shot server answers the next request with a session cookie and a JSON
				// message but not the success reply, so login must still fail.
				Task.Run(() =>
				{
					var context = other.GetContext();
					var body = Encoding.UTF8.GetBytes("{\"message\":\"Account locked\"}");
					context.Response.ContentType = "application/json";
					context.Response.AddHeader("Set-Cookie", "session=1");
					context.Response.OutputStream.Write(body, 0, body.Length);
					context.Response.Close();
				});
				// Login reads BaseUrl from the settings at call time, so this redirects the retry
				// to the one-shot server.
				_host.Settings.Item("TelavoxAddin").Write("BaseUrl", "http://127.0.0.1:" + port);
				api.SetPassword("secret");
				login = api.Login();
				e = Assert.Throws<AggregateException>(() => login.Wait());
				Assert.Equal("Received unexpected reply from the Telavox API:\n\nAccount locked", e.InnerException.Message);
				Assert.False(api.IsAuthenticated());
			}
		}

		/// <summary>Saves the credentials as the login form's OK does with "remember" ticked.</summary>
		private void RememberCredentials(string username, string password)
		{
			// The store type is looked up by name in the add-in's own assembly and handed the host
			// wrapped as a COM object, as the add-in receives it.
			dynamic store = Activator.CreateInstance(((object)_addin).GetType().Assembly.GetType("Telavox.Utils.CredentialStore"));
			store.Username = username;
			store.Password = password;
			((object)store).GetType().GetMethod("StoreCredentials").Invoke(store, new[] { ComObject.Wrap(_host) });
		}

		/// <summary>Dials as the host does; a dialog left open would block, so the call must end in time.</summary>
		private void Dial(string number)
		{
			var addin = _addin;
			var dial = new Thread(() => { addin.Dial(number); });
			dial.Start();
			Assert.True(dial.Join(TimeSpan.FromSeconds(20)), "Dial did not return");
		}

		private object Field(string name)
		{
			// GetField returns null for an unknown name, so a misspelt field name fails here with
			// a NullReferenceException.
			return ((object)_addin).GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_addin);
		}
	}
}
