/*
 * Downloads an HTTP resource to a file and resumes from the existing file length when the server
 * supports byte ranges. Download first sends a HEAD request to learn the length and range support
 * and compares that with the local file. It then skips the download, fetches the rest in chunks,
 * or fetches the whole body in one GET. Every request goes through GetResponseAsync, and its task
 * is waited on with the caller's token, so cancellation surfaces as an OperationCanceledException.
 */
namespace Nordalix.AutoUpdate
{
    using System;
    using System.IO;
    using System.Net;
    using System.Reflection;
    using System.Threading;

    using AutoUpdate.Exceptions;
    using AutoUpdate.Logging;

    /// <summary>
    /// Filled in by GetHeader and passed along so later steps share the length, the range support
    /// and the token.
    /// </summary>
    public class HttpDownloadState
    {
        /// <summary>
        /// -1 when the server sends no Content-Length.
        /// </summary>
        public long ContentLength { get; set; }

        public bool SupportsRanges { get; set; }

        public CancellationToken CancellationToken { get; set; }
    }

    public class HttpDownload : IDownload
    {
        /// <summary>
        /// 4 MiB per ranged request.
        /// </summary>
        private const long DownloadChunkSize = 4194304;

        private const int CopyBufferSize = 81920;

        private static readonly ILogger Log = LoggerFactory.Instance.GetLogger(MethodBase.GetCurrentMethod().DeclaringType?.FullName);

        public string UserAgent { get; set; }

        /// <summary>
        /// If the local file is larger than the server's length, it is deleted and the download
        /// restarts. If it is smaller, or the server length is unknown (-1), the download runs. If
        /// the sizes are equal, the file is assumed complete. For example, with a 10,000,000-byte
        /// resource, a 6,000,000-byte local file and range support, the download resumes at byte
        /// 6,000,000.
        /// </summary>
        public void Download(string url, string path, CancellationToken cancellationToken)
        {
            Log.Debug("Download {0} to destination {1}.", url, path);
            var state = new HttpDownloadState { CancellationToken = cancellationToken };

            this.GetHeader(url, state);

            var actualLength = File.Exists(path) ? new FileInfo(path).Length : 0;

            if (actualLength > state.ContentLength)
            {
                Log.Info("File exists and is larger than reported by server, deleting.");
                File.Delete(path);
                actualLength = 0;
            }

            if (actualLength < state.ContentLength || state.ContentLength < 0)
            {
                // Resuming needs both range support and a known length; otherwise GetContent
                // rewrites the whole file.
                if (state.SupportsRanges && state.ContentLength >= 0)
                {
                    Log.Debug("Byte ranges supported.");
                    try
                    {
                        this.GetContentWithResumeSupport(url, path, state);
                    }
                    catch (DownloadCorruptedException)
                    {
                        Log.Error($"Download may be corrupted, attempting to delete target file {path}");
                        File.Delete(path);
                        throw;
                    }
                }
                else
                {
                    Log.Debug("Byte ranges NOT supported.");
                    this.GetContent(url, path, state);
                }

                Log.Debug("Download Complete");
            }
            else
            {
                Log.Debug("File exists and is same size as reported by server, assuming already downloaded.");
            }
        }

        /// <summary>
        /// Timeout (30 s) limits the wait for a response and is enforced by GetResponseAsync;
        /// ReadWriteTimeout (60 s) limits stream reads and writes. UserAgent is sent only when set.
        /// </summary>
        private WebRequest CreateRequest(string url, string method)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.Timeout = (int)TimeSpan.FromSeconds(30).TotalMilliseconds;
            request.ReadWriteTimeout = (int)TimeSpan.FromSeconds(60).TotalMilliseconds;
            request.AllowAutoRedirect = true;
            if (!string.IsNullOrEmpty(this.UserAgent))
            {
                request.UserAgent = this.UserAgent;
            }

            return request;
        }

        private void GetHeader(string url, HttpDownloadState state)
        {
            var webRequest = this.CreateRequest(url, "HEAD");

            var getResponseTask = webRequest.GetResponseAsync(state.CancellationToken);
            getResponseTask.Wait(state.CancellationToken);

            using (var response = getResponseTask.Result)
            {
                // Any Accept-Ranges value that contains "bytes" counts as support; a missing
                // header means no support.
                var acceptRanges = response.Headers[HttpResponseHeader.AcceptRanges];
                state.SupportsRanges = acceptRanges != null && acceptRanges.Contains("bytes");
                state.ContentLength = response.ContentLength;
            }
        }

        /// <summary>
        /// AddRange bounds are inclusive, so from=0 and to=4194304 ask for 4,194,305 bytes. The
        /// return value is the response's Content-Length, which the caller adds to its offset so
        /// the next request starts right after the bytes received. The whole chunk is buffered in
        /// memory before it reaches the file, so a network failure mid-chunk writes nothing.
        /// </summary>
        private long GetContentChunk(string url, long from, long to, Stream destination, CancellationToken token)
        {
            var webRequest = (HttpWebRequest)this.CreateRequest(url, "GET");
            webRequest.AddRange(from, to);

            Log.Debug("Requesting bytes {0:D} to {1:D} from server.", from, to);

            var getResponseTask = webRequest.GetResponseAsync(token);
            getResponseTask.Wait(token);

            using (getResponseTask.Result)
            {
                var responseStream = getResponseTask.Result.GetResponseStream();
                if (responseStream == null)
                {
                    throw new DownloadException("No response stream returned.");
                }

                var chunkSize = (int)getResponseTask.Result.ContentLength;

                using (var streamCache = new MemoryStream(chunkSize))
                {
                    responseStream.CopyToAsync(streamCache, chunkSize, token).Wait(token);
                    streamCache.Position = 0;

                    try
                    {
                        streamCache.CopyTo(destination);
                    }
                    catch (Exception ex)
                    {
                        // Wrapped so that Download can recognise a failed file write and delete
                        // the file.
                        throw new DownloadCorruptedException("Could not write from buffer to target stream.", ex);
                    }
                }

                Log.Debug("Read {0:D} bytes from network, written to destination.", chunkSize);

                return chunkSize;
            }
        }

        /// <summary>
        /// File.OpenWrite keeps the existing content, and seeking to the end makes each chunk
        /// append. The loop ends when the offset reaches the reported length; a last range that
        /// runs past the end is answered with only the remaining bytes.
        /// </summary>
        private void GetContentWithResumeSupport(string url, string path, HttpDownloadState state)
        {
            using (var destination = File.OpenWrite(path))
            {
                var actualLength = destination.Length;

                if (actualLength > state.ContentLength)
                {
                    throw new DownloadException("Local file length > remote file length.");
                }

                destination.Seek(0, SeekOrigin.End);

                while (actualLength < state.ContentLength)
                {
                    actualLength += this.GetContentChunk(url, actualLength, actualLength + DownloadChunkSize, destination, state.CancellationToken);
                }
            }
        }

        /// <summary>
        /// File.Create truncates any existing file, so this path always starts from byte zero.
        /// </summary>
        private void GetContent(string url, string path, HttpDownloadState state)
        {
            var webRequest = this.CreateRequest(url, "GET");

            var getResponseTask = webRequest.GetResponseAsync(state.CancellationToken);
            getResponseTask.Wait(state.CancellationToken);

            using (getResponseTask.Result)
            {
                var responseStream = getResponseTask.Result.GetResponseStream();
                if (responseStream == null)
                {
                    throw new DownloadException("No response stream returned.");
                }

                using (var fileStream = File.Create(path))
                {
                    responseStream.CopyToAsync(fileStream, CopyBufferSize, state.CancellationToken).Wait(state.CancellationToken);
                }
            }
        }
    }
}
