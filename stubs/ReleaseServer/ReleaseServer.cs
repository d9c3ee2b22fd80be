/*
 * Stand-in for the maker's release server that 002 AutoUpdate asks for newer builds. It serves the
 * builds kept in a folder, "<folder>/<product>/<channel>/<version>/<the build's file>", on
 * http://127.0.0.1:<port>/:
 *   GET  api/v1/builds/<product>/versions/?tag=<channel>  the versions as JSON
 *        {"name": product, "versions_list": [{"href": "/api/v1/builds/<product>/versions/<version>/", "version": ...}]}
 *   HEAD <href>file                                       Content-Length (and Accept-Ranges: bytes)
 *   GET  <href>file                                       the file, or with Range: bytes=a-b that slice (206)
 * and prints each request.
 *
 * Usage: ReleaseServerStandIn <port> <folder> [--no-ranges]
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace Nordalix.Stubs
{
    public class ReleaseServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _folder;
        private readonly bool _ranges;

        /// <summary>The requests served, as "METHOD path [range]".</summary>
        public readonly List<string> Requests = new List<string>();

        public ReleaseServer(int port, string folder, bool ranges = true)
        {
            _folder = folder;
            _ranges = ranges;
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        public static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("Usage: ReleaseServerStandIn <port> <folder> [--no-ranges]");
                Environment.Exit(2);
            }
            new ReleaseServer(int.Parse(args[0]), args[1], !args.Contains("--no-ranges"));
            Console.WriteLine("Release server stand-in on http://127.0.0.1:{0}/ serving {1}", args[0], Path.GetFullPath(args[1]));
            Thread.Sleep(Timeout.Infinite);
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Handle(context);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Request failed: " + e.Message);
                    context.Response.Abort();
                }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var line = (request.HttpMethod + " " + request.Url.PathAndQuery + " " + request.Headers["Range"]).Trim();
            lock (Requests)
                Requests.Add(line);
            Console.WriteLine(line);

            // api/v1/builds/<product>/versions/[<version>/file]
            var parts = request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
            if (parts.Length >= 5 && parts[0] == "api" && parts[1] == "v1" && parts[2] == "builds" && parts[4] == "versions")
            {
                if (parts.Length == 5 && request.HttpMethod == "GET")
                {
                    Versions(context, parts[3], request.QueryString["tag"] ?? "released");
                    return;
                }
                if (parts.Length == 7 && parts[6] == "file")
                {
                    var file = BuildFile(parts[3], parts[5]);
                    if (file != null)
                    {
                        File(context, file);
                        return;
                    }
                }
            }
            Send(context, 404, "text/plain", Encoding.UTF8.GetBytes("Not found"));
        }

        private void Versions(HttpListenerContext context, string product, string channel)
        {
            var folder = Path.Combine(_folder, product, channel);
            Version version;
            var versions = Directory.Exists(folder)
                ? Directory.GetDirectories(folder).Select(Path.GetFileName).Where(name => Version.TryParse(name, out version))
                : Enumerable.Empty<string>();
            var list = versions.Select(v => string.Format("{{\"href\":\"/api/v1/builds/{0}/versions/{1}/\",\"version\":\"{1}\"}}", Uri.EscapeDataString(product), v));
            var json = string.Format("{{\"name\":\"{0}\",\"versions_list\":[{1}]}}", product, string.Join(",", list));
            Send(context, 200, "application/json", Encoding.UTF8.GetBytes(json));
        }

        /// <summary>The file kept for that version of the product, on whichever channel.</summary>
        private string BuildFile(string product, string version)
        {
            var productFolder = Path.Combine(_folder, product);
            if (!Directory.Exists(productFolder))
                return null;
            return Directory.GetDirectories(productFolder)
                .Select(channel => Path.Combine(channel, version))
                .Where(Directory.Exists)
                .SelectMany(Directory.GetFiles)
                .FirstOrDefault();
        }

        private void File(HttpListenerContext context, string path)
        {
            var response = context.Response;
            var length = new FileInfo(path).Length;
            if (_ranges)
                response.AddHeader("Accept-Ranges", "bytes");
            if (context.Request.HttpMethod == "HEAD")
            {
                response.ContentLength64 = length;
                response.Close();
                return;
            }

            long from = 0, to = length - 1;
            var range = context.Request.Headers["Range"];
            if (_ranges && range != null && range.StartsWith("bytes="))
            {
                var bounds = range.Substring(6).Split('-');
                from = long.Parse(bounds[0]);
                if (bounds[1].Length > 0)
                    to = Math.Min(long.Parse(bounds[1]), length - 1);
                if (from > to)
                {
                    response.AddHeader("Content-Range", "bytes */" + length);
                    Send(context, 416, "text/plain", new byte[0]);
                    return;
                }
                response.StatusCode = 206;
                response.AddHeader("Content-Range", string.Format("bytes {0}-{1}/{2}", from, to, length));
            }

            response.ContentType = "application/octet-stream";
            response.ContentLength64 = to - from + 1;
            using (var stream = System.IO.File.OpenRead(path))
            {
                stream.Seek(from, SeekOrigin.Begin);
                var buffer = new byte[81920];
                for (var left = to - from + 1; left > 0; )
                {
                    var read = stream.Read(buffer, 0, (int)Math.Min(buffer.Length, left));
                    response.OutputStream.Write(buffer, 0, read);
                    left -= read;
                }
            }
            response.Close();
        }

        private static void Send(HttpListenerContext context, int status, string contentType, byte[] body)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
