/*
 * Performs one HTTP request to Address with the configured Method and returns the response body as
 * text. SetCredentials and SetProxy store optional user and proxy credentials. GetResponseXml
 * applies them only when the user name or proxy address is non-blank. Errors from creating or
 * sending the request are not caught and reach the caller, while a received response is closed in
 * a finally block.
 */
using Nordalix.Satsuma.Utility.Core;
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;

namespace Nordalix.Satsuma.Utility
{
    public class WebRequest
    {
        #region Private Fields
        protected static readonly log4net.ILog Log = ClientLog.GetLog(MethodBase.GetCurrentMethod().DeclaringType);

        private string _proxyAddress = string.Empty;

        private string _proxyPassword = string.Empty;

        private string _proxyUsername = string.Empty;

        private string _webPassword = string.Empty;

        private string _webUsername = string.Empty;
        #endregion

        #region Public Constructors
        public WebRequest()
        {
            // Method starts empty and must be set to an HTTP verb such as GET before
            // GetResponseXml, because HttpWebRequest rejects an empty method.
            Method = string.Empty;
            Address = string.Empty;
            ContentLength = 0;
        }
        #endregion

        #region Public Properties
        public string Address { get; set; }

        public int ContentLength { get; set; }

        public string Method { get; set; }
        #endregion

        #region Public Methods
        public string GetResponseXml()
        {
            // Clean up.
            HttpWebResponse response = null;

            try
            {
                // Create a WebRequest.
                Log.DebugFormat("Creating a web request for with url '{0}'.", Address);
                // The cast needs an http or https Address; other schemes create a different
                // WebRequest type and fail the cast.
                HttpWebRequest request = (HttpWebRequest)System.Net.WebRequest.Create(Address);

                // Set the method.
                request.Method = Method;

                // Set user credentials to log on ther service.
                if (!string.IsNullOrWhiteSpace(_webUsername))
                {
                    Log.DebugFormat("Setting request credentials for user '{0}'", _webUsername);
                    request.Credentials = new NetworkCredential(_webUsername, _webPassword);
                }             

                // Check if proxy is to be used.
                if (!string.IsNullOrWhiteSpace(_proxyAddress))
                {
                    Log.DebugFormat("Setting up proxy with address '{0}'.", _proxyAddress);
                    // new Uri throws when the proxy address is not an absolute URI.
                    WebProxy proxy = new WebProxy(new Uri(_proxyAddress));
                   
                    if (!string.IsNullOrWhiteSpace(_proxyUsername))
                    {
                        Log.DebugFormat("Setting up proxy credentials for user '{0}'.", _proxyUsername);
                        proxy.Credentials = new NetworkCredential(_proxyUsername, _proxyPassword);
                    }
                    else
                    {
                        Log.Debug("Using default network credentials for proxy.");
                        // Without a proxy user name, the proxy gets the current Windows user's
                        // default network credentials.
                        proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                    }

                    request.Proxy = proxy;
                }

                // Get the response.
                response = (HttpWebResponse)request.GetResponse();

                // Get the response contents.
                Stream receiveStream = response.GetResponseStream();
                // The body is decoded as UTF-8, whatever charset the response declares. An HTTP
                // error status has already surfaced as a WebException from GetResponse before this
                // point.
                Encoding encode = System.Text.Encoding.UTF8;

                // Return the response as string.
                StreamReader readStream = new StreamReader(receiveStream, encode);
                return readStream.ReadToEnd();
            }
            finally
            {
                // Close the request.
                if(response != null)
                    response.Close();
            }
        }

        /// <summary>
        /// Stored until the next GetResponseXml call; a blank username means no credentials are
        /// sent.
        /// </summary>
        public void SetCredentials(string username, string password)
        {
            _webUsername = username;
            _webPassword = password;
        }

        public void SetProxy(string address, string username, string password)
        {
            _proxyAddress = address;
            _proxyUsername = username;
            _proxyPassword = password;
        }
        #endregion
    }
}
