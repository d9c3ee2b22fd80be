/*
 * Wraps an HTTP dialing API. Login sends the username and the SecureString password as Basic
 * authentication to auth/login and keeps the cookies it gets back. Dial logs in first if no cookie
 * is held, then sends a normalized number to dial/{number} with that cookie. Setting the username
 * or calling SetPassword drops the cookie, so the next Dial logs in again. On an authentication
 * error during Dial, HandleResponse clears the cookie, logs in once more and repeats the dial with
 * retry off, so a second failure clears the password and throws TelavoxApiException.
 */
using Nordalix.Logger;
using Nordalix.Logger.Extensions;
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Telavox.Utils;

namespace Nordalix.Telavox
{
    public class TelavoxApi
    {
        public TelavoxApi(ILogger logger, TelavoxSettings settings)
        {
            _logger = logger;
            _password = new SecureString();
            _settings = settings;
        }

        public string Username
        {
            get { return _username; }

            set
            {
                _username = value;
                _authCookie = null;
            }
        }

        public SecureString Password { get { return _password; } }

        /// <summary>
        /// Clears the existing SecureString and refills it one character at a time, so a null value
        /// leaves it empty. The cookie is dropped because it was obtained with the old password.
        /// </summary>
        public void SetPassword(string value)
        {
            _password.Clear();

            if (value != null)
            {
                foreach (var c in value)
                    _password.AppendChar(c);
            }

            _authCookie = null;
        }

        private HttpClient CreateHttpClient()
        {
            // Cookie handling in the handler is off, so the auth cookie lives only in _authCookie
            // and is sent by hand as a header. The base address comes from the BaseUrl setting,
            // falling back to the default.
            var httpClient = new HttpClient(new HttpClientHandler() { UseCookies = false });

            httpClient.BaseAddress = new Uri(_settings.Read("BaseUrl", BaseUrl));

            // Set common headers for all requests
            httpClient.DefaultRequestHeaders.Accept.Clear();
            httpClient.DefaultRequestHeaders.Accept.Add(
                new MediaTypeWithQualityHeaderValue("application/json"));

            return httpClient;
        }

        public bool IsAuthenticated()
        {
            return !string.IsNullOrEmpty(_authCookie);
        }

        private async Task HandleResponse(HttpResponseMessage response, string number = null, bool retry = false)
        {
            // The body is read first because its JSON message drives both the error and the
            // success checks, and a non-JSON body leaves the message empty. A JSON body that fails
            // to parse is logged and rethrown.
            var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            string message = string.Empty;

            if (response.Content.Headers.ContentType != null &&
                string.Equals(response.Content.Headers.ContentType.MediaType, "application/json", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    var json = JObject.Parse(content);
                    message = (string)json.GetValue("message") ?? string.Empty;
                }
                catch (Exception e)
                {
                    _logger.LogException(e, "Failed to parse response json.");
                    throw;
                }
            }

            if (!response.IsSuccessStatusCode)
            {
                // A 401 counts as an authentication failure, and so does a 400 whose message
                // mentions authorization in any letter case.
                if ((response.StatusCode == System.Net.HttpStatusCode.BadRequest && message.ToLower().Contains("authorization")) ||
                    (response.StatusCode == System.Net.HttpStatusCode.Unauthorized))
                {
                    _authCookie = null;

                    // Only Dial passes a number and retry, so a failed Login goes straight to
                    // clearing the password and throwing.
                    if (retry && number != null)
                    {
                        await RetryDial(number).ConfigureAwait(false);
                        return;
                    }

                    _password.Clear();
                    throw new TelavoxApiException("Authentication with Telavox Flow failed. " +
                        "Please check your username and password.");
                }
                else
                {
                    throw new TelavoxApiException(string.Format("Telavox API returned unexepected status code {0:D}. Error message:\n\n{1}", response.StatusCode, message));
                }
            }

            // Even a success status is rejected unless the message is exactly OK, so an empty or
            // non-JSON success body throws.
            if (message != "OK")
            {
                throw new TelavoxApiException("Received unexpected reply from the Telavox API:\n\n" + message);
            }
        }

        private async Task RetryDial(string number)
        {
            _logger.Log("Dial: Authentication failed, retrying...");
            await Login().ConfigureAwait(false);
            // Passing retry false stops a second authentication failure from looping back here.
            await Dial(number, retry: false).ConfigureAwait(false);
        }

        private string ConvertPasswordToUnsecureString()
        {
            if (_password == null)
            {
                throw new ArgumentNullException("_password");
            }

            // The password is copied into unmanaged memory and read back as a managed string. The
            // buffer is zeroed and freed in finally whether or not the read succeeds.
            var unmanagedPasswordString = IntPtr.Zero;
            try
            {
                unmanagedPasswordString = Marshal.SecureStringToGlobalAllocUnicode(_password);

                return Marshal.PtrToStringUni(unmanagedPasswordString);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(unmanagedPasswordString);
            }
        }

        public async Task Login()
        {
            using (var client = CreateHttpClient())
            {
                var passwordString = ConvertPasswordToUnsecureString();
                // Builds username:password as ISO-8859-1 bytes and then Base64, which is the form
                // the Basic scheme header carries.
                var authenticationBytes = Encoding.GetEncoding("ISO-8859-1").GetBytes(_username + ":" + passwordString);
                var authenticationHeader = Convert.ToBase64String(authenticationBytes);

                // Base64 encode Username:Password and send to Telavox API
                client.DefaultRequestHeaders.Authorization =
                    new AuthenticationHeaderValue("Basic", authenticationHeader);

                var query = "auth/login";
                var response = await client.GetAsync(query).ConfigureAwait(false);

                // HandleResponse throws on any failure, so the cookie is only read from a reply
                // that passed the status and message checks.
                await HandleResponse(response).ConfigureAwait(false);

                // extract cookie and store it
                if (!response.Headers.TryGetValues("Set-Cookie", out var cookieArray))
                {
                    throw new TelavoxApiException(
                        "Did not receive authorization cookie from Telavox API."
                    );
                }
                // Keeps only the name=value part of each Set-Cookie value and joins them for a
                // Cookie header. For example, a=1; Path=/ and b=2; HttpOnly become a=1; b=2.
                _authCookie = string.Join("; ", cookieArray.Select(c => c.Split(';')[0].Trim()));
            }
        }

        public async Task Dial(string number, bool retry = true)
        {
            // If no authorization cookie exists, login
            if (_authCookie == null)
            {
                await Login().ConfigureAwait(false);
            }

            // Replace '+' with '00', remove '-' and ' ' characters
            number = number.Replace("+", "00").Replace("-", "").Replace(" ", "");

            using (var client = CreateHttpClient())
            {
                var query = "dial/" + number;

                query += _settings.UseMobileCallouts ? "?onlycallmobile=true" : "";

                // add cookie to headers
                client.DefaultRequestHeaders.Add("Cookie", _authCookie);

                var response = await client.GetAsync(query).ConfigureAwait(false);

                await HandleResponse(response, number, retry).ConfigureAwait(false);
            }
        }

        private readonly ILogger _logger;

        private readonly TelavoxSettings _settings;

        //hold username and password
        private string _username;

        private SecureString _password;

        private string _authCookie;

        //Base url for the API, unless the settings give another
        private static readonly string BaseUrl = "https://api.telavox.se";
    }

    [Serializable]
    public class TelavoxApiException : Exception
    {
        public TelavoxApiException()
        {
        }

        /// <summary>
        /// This serialization constructor lets the [Serializable] exception be rebuilt from
        /// serialized data.
        /// </summary>
        [SecuritySafeCritical]
        protected TelavoxApiException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        public TelavoxApiException(string message) : base(message)
        {
        }

        public TelavoxApiException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
