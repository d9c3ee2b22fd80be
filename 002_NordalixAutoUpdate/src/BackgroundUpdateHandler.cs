/*
 * Runs a low-priority background thread that polls a release API for a newer version of a product,
 * downloads it to a temp folder and raises UpdateAvailable once the file is ready. Start creates
 * the thread and hands it the token of the shared CancellationTokenSource. Stop cancels that
 * source, waits briefly and then aborts the thread. Each poll asks Api for the newest version
 * above the current one, picks UncDownload or HttpDownload by URL kind, and stores the result in
 * AvailableUpdate before raising the event. The thread sleeps 8 hours after a clean poll and 15
 * minutes after any failure, and wakes early on cancellation.
 */
namespace Nordalix.AutoUpdate
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Threading;

    using AutoUpdate.Exceptions;
    using AutoUpdate.Logging;
    using AutoUpdate.ReleaseInfo;

    /// <summary>
    /// Carrier object for Thread.Start(object), since the thread entry point takes a single untyped
    /// argument.
    /// </summary>
    public class BackgroundThreadParameters
    {
        public CancellationToken CancellationToken { get; set; }
    }

    public class BackgroundUpdateHandler
    {
        private static readonly ILogger Log = LoggerFactory.Instance.GetLogger(typeof(BackgroundUpdateHandler).FullName);

        /// <summary>
        /// Pause between polls after a check that succeeded, whether or not a newer version was
        /// found.
        /// </summary>
        private static readonly TimeSpan _sUpdateInterval = TimeSpan.FromHours(8);

        /// <summary>
        /// Default wait before each download attempt, used when the constructor gets no
        /// delayOverride.
        /// </summary>
        private static readonly TimeSpan _sDownloadDelayWhenStarted = TimeSpan.FromMinutes(3);

        private readonly string _apiUrl;

        private readonly Version _currentVersion;

        private readonly string _channel;

        private readonly string _product;

        /// <summary>
        /// Read by Start, Stop and DownloadUpdate, and by the polling loop through the token copied
        /// into BackgroundThreadParameters; Start replaces it only once it has been cancelled.
        /// </summary>
        private CancellationTokenSource _cancellationSource;

        private readonly TimeSpan _downloadDelayWhenStarted;

        private Thread _backgroundThread;

        public BackgroundUpdateHandler(string apiUrl, string product, string channel, Version currentVersion, TimeSpan? delayOverride = null)
        {
            if (apiUrl == null)
            {
                throw new ArgumentNullException(nameof(apiUrl));
            }
            if (product == null)
            {
                throw new ArgumentNullException(nameof(product));
            }
            if (channel == null)
            {
                channel = "released";
            }
            if (currentVersion == null)
            {
                currentVersion = new Version("0.0.0.0");
            }

            // A zero or negative override turns off the pre-download wait, because DownloadUpdate
            // waits only when TotalSeconds > 0.
            _downloadDelayWhenStarted = delayOverride ?? _sDownloadDelayWhenStarted;

            if (apiUrl.EndsWith("/"))
            {
                _apiUrl = apiUrl.Substring(0, apiUrl.Length - 1);
            }
            else
            {
                _apiUrl = apiUrl;
            }

            _channel = channel;
            _currentVersion = currentVersion;
            _product = product;
            _cancellationSource = new CancellationTokenSource();

            Log.Info($"BackgroundUpdateHandler configured with url = {_apiUrl}, product = {_product}, channel = {_channel}, current version = {_currentVersion} and start delay of {_downloadDelayWhenStarted.TotalMinutes}mins");
        }

        public event EventHandler<UpdateAvailableEventArgs> UpdateAvailable;

        public Update AvailableUpdate { get; private set; }

        /// <summary>
        /// Invoked from the background thread, so handlers run there and not on the thread that
        /// called Start.
        /// </summary>
        protected void OnUpdateAvailable()
        {
            this.UpdateAvailable?.Invoke(this, new UpdateAvailableEventArgs(this.AvailableUpdate));
        }

        /// <summary>
        /// Only one thread runs at a time, so a second Start before Stop throws. After a Stop the
        /// source is already cancelled, so a fresh one is made here; otherwise the new thread would
        /// skip downloads and stop after its first poll.
        /// </summary>
        public void Start()
        {
            if (_backgroundThread != null)
            {
                throw new InvalidOperationException("Already started.");
            }

            if (_cancellationSource.IsCancellationRequested)
            {
                _cancellationSource = new CancellationTokenSource();
            }

            _backgroundThread = new Thread(this.BackgroundThreadStart)
            {
                Name = "Nordalix AutoUpdater Thread",
                IsBackground = true,
                Priority = ThreadPriority.Lowest
            };

            var parameters =
                new BackgroundThreadParameters
                {
                    CancellationToken = _cancellationSource.Token
                };
            _backgroundThread.Start(parameters);
        }

        /// <summary>
        /// Cancels first so the loop and any download wake from their waits, then gives the thread
        /// 500 ms before calling Abort. Any exception from the join or the abort is logged and
        /// swallowed, and the thread reference is cleared so Start can be called again.
        /// </summary>
        public void Stop()
        {
            if (_backgroundThread == null)
            {
                throw new InvalidOperationException("Not started.");
            }

            _cancellationSource.Cancel();

            try
            {
                if (_backgroundThread.IsAlive && !_backgroundThread.Join(TimeSpan.FromMilliseconds(500)))
                {
                    Log.Warn("Aborting background thread.");
                    _backgroundThread.Abort();
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Exception during Stop, ignoring: {ex.Message}\r\n{ex.StackTrace}");
            }
            _backgroundThread = null;
        }

        /// <summary>
        /// Creates a new Api client per poll and returns null when nothing is newer than
        /// _currentVersion. Exceptions from the request or from parsing reach the loop, which
        /// retries in 15 minutes.
        /// </summary>
        private ApiVersion GetRecommendedUpdate()
        {
            var api = new Api(_apiUrl);

            Log.Debug("Check for update, channel = {0}, current version = {1}.", _channel, _currentVersion);

            return api.GetRecommendedUpdate(_channel, _product, _currentVersion);
        }

        private static string GetDestinationPath(Version version)
        {
            return Path.Combine(Path.GetTempPath(), "Nordalix", $"AutoUpdateRawDownload_", version + ".exe");
        }

        /// <summary>
        /// Poll loop outcomes: the check throws, so it waits 15 min; the check returns null, so it
        /// waits 8 h; the download fails or is cancelled, so it waits 15 min; the download
        /// succeeds, so it raises the event and waits 8 h. The cancellation test before the wait
        /// ends the loop without sleeping once Stop has run.
        /// </summary>
        private void BackgroundThreadStart(object parameter)
        {
            Log.Info("Background thread starting...");

            var data = (BackgroundThreadParameters)parameter;

            do
            {
                Log.Debug("Start Poll");
                ApiVersion recommendation = null;
                TimeSpan sleepTime;

                try
                {
                    recommendation = this.GetRecommendedUpdate();
                    sleepTime = _sUpdateInterval;
                }
                catch (Exception ex)
                {
                    Log.Error("Failed to check for recommended update.", ex);
                    sleepTime = TimeSpan.FromMinutes(15);
                }

                if (recommendation != null)
                {
                    Log.Info($"Found recommended version {recommendation.Version}, starting download.");

                    var success = this.DownloadUpdate(recommendation);
                    if (!success || this.AvailableUpdate == null)
                    {
                        sleepTime = TimeSpan.FromMinutes(15);
                    }
                    else
                    {
                        this.OnUpdateAvailable();
                    }
                }

                // Check wether thread is canceled.
                if (data.CancellationToken.IsCancellationRequested)
                {
                    break;
                }

                Log.Debug("Waiting for {0} seconds.", sleepTime);

                // Wait for some time.
                data.CancellationToken.WaitHandle.WaitOne(sleepTime);
            }
            while (!data.CancellationToken.IsCancellationRequested);

            Log.Info("Background thread exited cleanly.");
        }

        /// <summary>
        /// Builds the file URL from the base URL, the release href and the literal "file", then
        /// sends a UNC URI to UncDownload and anything else to HttpDownload. It first waits the
        /// configured delay, which cancellation cuts short, then clears other files from the target
        /// folder and downloads. It returns true only when the file is in place and AvailableUpdate
        /// is set; every failure, including cancellation, is logged and returns false instead of
        /// throwing.
        /// </summary>
        private bool DownloadUpdate(ApiVersion recommendation)
        {
            var url = new Uri($@"{_apiUrl}{recommendation.Path}file");
            var downloader = url.IsUnc ? (IDownload)new UncDownload() : new HttpDownload();
            var destinationPath = GetDestinationPath(recommendation.Version);

            if (_downloadDelayWhenStarted.TotalSeconds > 0)
            {
                Log.Info($"Waiting {_downloadDelayWhenStarted.TotalMinutes} minutes before starting download...");
                _cancellationSource.Token.WaitHandle.WaitOne(_downloadDelayWhenStarted);
            }

            if (_cancellationSource.IsCancellationRequested)
            {
                return false;
            }

            try
            {
                // Deletes every other file in the folder but keeps the file for this version, so a
                // partial download can resume.
                CreateAndClearDestinationFolder(destinationPath);

                Log.Info($"Commencing dowload from url {url} to path {destinationPath}.");
                downloader.Download(url.ToString(), destinationPath, _cancellationSource.Token);
                // UncDownload returns normally when cancelled and leaves a partial file, so
                // cancellation is checked again here before the file is reported as available.
                if (_cancellationSource.IsCancellationRequested)
                {
                    Log.Info("Download canceled");
                    return false;
                }

                this.AvailableUpdate = new Update
                                           {
                                               Path = destinationPath,
                                               Release = recommendation
                                           };
            }
            catch (OperationCanceledException)
            {
                Log.Info("Download canceled");
                return false;
            }
            catch (WebException webEx)
            {
                // A RequestCanceled status is logged as a cancellation; other statuses are logged
                // as errors.
                if (webEx.Status == WebExceptionStatus.RequestCanceled)
                {
                    Log.Info("Dowload canceled");
                    return false;
                }
                Log.Error($"WebException attempting download: {webEx}");
                return false;
            }
            catch (Exception ex)
            {
                Log.Error($"Caught exception attempting download: {ex}");
                return false;
            }
            
            Log.Info("Download successfully completed");
            return true;
        }

        /// <summary>
        /// Files are compared with the target path case-insensitively, so the target survives even
        /// if letter case differs. Files that cannot be deleted are logged and left in place. A
        /// missing directory is created, along with its Nordalix parent.
        /// </summary>
        private static void CreateAndClearDestinationFolder(string path)
        {
            var destinationDir = Path.GetDirectoryName(path);
            if (destinationDir == null)
            {
                throw new Exception("Failed to construct destination directory name.");
            }

            if (Directory.Exists(destinationDir))
            {
                foreach (var tempFile in Directory.GetFiles(destinationDir).Where(tempFile => !string.Equals(tempFile, path, StringComparison.InvariantCultureIgnoreCase)))
                {
                    try
                    {
                        File.Delete(tempFile);
                    }
                    catch (Exception ex)
                    {
                        Log.Warn("Failed to remove file in destination directory, continuing anyway.", ex);
                    }
                }
            }
            else
            {
                Directory.CreateDirectory(destinationDir);
            }
        }
    }
}
