/*
 * Queries a release service for a product's versions on a channel and picks the newest one,
 * returning it only if it is newer than the running version. The JSON reply is mapped onto
 * ApiVersions and ApiVersion through their DataMember names.
 */
namespace Nordalix.AutoUpdate.ReleaseInfo
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Net;
    using System.Runtime.Serialization;
    using System.Text;

    using AutoUpdate.Logging;

    using Newtonsoft.Json;

    [DebuggerDisplay("{Version}")]
    [DataContract]
    public class ApiVersion
    {
        /// <summary>
        /// Relative link to the release; BackgroundUpdateHandler appends it to the base URL and
        /// then adds "file".
        /// </summary>
        [DataMember(Name = "href")]
        public string Path { get; set; }

        [DataMember(Name = "version")]
        public Version Version { get; set; }
    }

    [DataContract]
    public class ApiVersions
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "versions_list")]
        public ApiVersion[] Versions { get; set; }
    }

    /// <summary>
    /// Accesses the api for checking available versions.
    /// </summary>
    public class Api
    {
        private static readonly ILogger Log = LoggerFactory.Instance.GetLogger(typeof(Api).FullName);

        private readonly Uri _baseUrl;

        public Api(string apiUrl)
        {
            _baseUrl = new Uri(apiUrl);
        }

        public ApiVersion GetRecommendedUpdate(string channel, string product, Version currentVersion)
        {
            var url = new Uri($"{_baseUrl}api/v1/builds/{System.Web.HttpUtility.UrlEncode(product)}/versions/?tag={System.Web.HttpUtility.UrlEncode(channel)}");

            var webRequest = (HttpWebRequest)WebRequest.Create(url);
            webRequest.Accept = "application/json";

            Log.Debug("Api request for versions: " + url);

            ApiVersions result;
            // The request is synchronous with no cancellation, and network and parse errors
            // propagate to the caller.
            using (var response = webRequest.GetResponse())
            using (var stream = response.GetResponseStream())
            using (var streamReader = new System.IO.StreamReader(stream, Encoding.UTF8))
            using (var jsonReader = new JsonTextReader(streamReader))
            {
                var serializer = new JsonSerializer();
                result = serializer.Deserialize<ApiVersions>(jsonReader);
            }

            // An empty or null list means no update, not an error.
            if ((result.Versions == null) || (result.Versions.Length == 0))
            {
                Log.Debug("Service returned 0 available versions.");
                return null;
            }

            Log.Debug("Available versions: {0}", result.Versions.Length);
            Log.Debug(string.Join(Environment.NewLine, result.Versions.Select(v => v.Version)));

            // Sorts newest first by Version comparison, which is numeric per component, so 1.10
            // ranks above 1.9. With versions 1.2, 1.10 and 1.9 and a current version of 1.9, 1.10
            // is returned; with a current version of 1.10, the method returns null.
            Array.Sort(result.Versions, (a, b) => b.Version.CompareTo(a.Version));
            var recommended = result.Versions[0];

            if (recommended.Version <= currentVersion)
            {
                Log.Debug("No updates available.");
                return null;
            }

            return recommended;
        }
    }
}
