/*
 * Copies a file from a file-system path to a destination, appending to whatever part already
 * exists so that an interrupted copy resumes.
 */
namespace Nordalix.AutoUpdate
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Threading;

    using AutoUpdate.Logging;

    public class UncDownload : IDownload
    {
        private static readonly ILogger Log =
            LoggerFactory.Instance.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);

        /// <summary>
        /// Kept in a field so the copy loop can check it between blocks.
        /// </summary>
        private CancellationToken _cancellationToken;

        /// <summary>
        /// Uses the same size rules as HttpDownload, with the source file's length: a larger local
        /// file is deleted and the copy restarts, a smaller one gets the rest appended, and an
        /// equal one is skipped.
        /// </summary>
        public void Download(string url, string path, CancellationToken cancellationToken)
        {
            Log.Debug("Download {0} to destination {1}.", url, path);
            _cancellationToken = cancellationToken;

            var actualLength = File.Exists(path) ? new FileInfo(path).Length : 0;
            var totalLength = new FileInfo(url).Length;

            if (actualLength > totalLength)
            {
                Log.Info("File exists and is larger than reported by server, deleting.");
                File.Delete(path);
                actualLength = 0;
            }

            if (actualLength < totalLength)
            {
                this.GetContentWithResumeSupport(url, path);
            }
            else
            {
                Log.Debug("File exists and is same size as reported by server, assuming already downloaded.");
            }
        }

        /// <summary>
        /// Reads the source from the destination's current length onward and appends there. For
        /// example, with a 10,000-byte source and 4,096 bytes already copied, it reads 4,096 bytes
        /// and then 1,808. Cancellation is checked after each block and ends the copy silently,
        /// leaving a partial file, so callers must check the token themselves.
        /// </summary>
        private void GetContentWithResumeSupport(string sourcePath, string destPath)
        {
            const int BufferSize = 4096;
            using (var source = File.OpenRead(sourcePath))
            using (var dest = File.OpenWrite(destPath))
            {
                var startPosition = dest.Length;
                dest.Seek(0, SeekOrigin.End);
                source.Seek(startPosition, SeekOrigin.Begin);
                var buffer = new byte[BufferSize];
                while (source.Position < source.Length)
                {
                    var read = source.Read(buffer, 0, (int)Math.Min(source.Length - source.Position, BufferSize));
                    dest.Write(buffer, 0, read);

                    if (_cancellationToken.IsCancellationRequested)
                    {
                        return;
                    }
                }
            }

            Log.Debug("Download complete.");
        }
    }
}
