/*
 * Wraps WebRequest's Begin/EndGetResponse in a Task that also enforces request.Timeout and aborts
 * the request when the cancellation token fires.
 */
namespace Nordalix.AutoUpdate
{
    using System;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;

    public static class WebRequestExtensions
    {
        public static Task<WebResponse> GetResponseAsync(
            this WebRequest request,
            CancellationToken token)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // Set by the timer callback on another thread so the response callback can report an
            // abort as a timeout rather than as a plain failure.
            var timeout = false;
            var completionSource = new TaskCompletionSource<WebResponse>();

            // An abort makes EndGetResponse throw a WebException, and the flags decide what the
            // task reports: after a timeout, a new WebException with status Timeout; after
            // cancellation, a cancelled task; otherwise, the original exception. The TrySet calls
            // let only the first outcome take effect.
            AsyncCallback responseCallback = result =>
            {
                try
                {
                    completionSource.TrySetResult(request.EndGetResponse(result));
                }
                catch (WebException e)
                {
                    if (timeout)
                        completionSource.TrySetException(new WebException(
                            "No response was received during the time-out period for a request.",
                            WebExceptionStatus.Timeout));
                    else if (token.IsCancellationRequested)
                        completionSource.TrySetCanceled();
                    else
                        completionSource.TrySetException(e);
                }
                catch (Exception ex)
                {
                    completionSource.TrySetException(ex);
                }
            };

            var asyncResult = request.BeginGetResponse(responseCallback, null);

            // A response that has already completed needs no watching, so no timer or cancellation
            // hook is registered.
            if (!asyncResult.IsCompleted)
            {
                // Waits once on the async handle for request.Timeout milliseconds and aborts the
                // request if no response has arrived by then; HttpDownload sets this timeout to 30
                // s.
                if (request.Timeout != Timeout.Infinite)
                {
                    WaitOrTimerCallback timeoutCallback = (state, timedOut) =>
                        {
                            if (timedOut)
                            {
                                timeout = true;
                                request.Abort();
                            }
                        };

                    ThreadPool.RegisterWaitForSingleObject(
                        asyncResult.AsyncWaitHandle,
                        timeoutCallback,
                        null,
                        request.Timeout,
                        true);
                }

                // The default token can never be cancelled, so it needs no watcher.
                if (token != CancellationToken.None)
                {
                    WaitOrTimerCallback cancelCallback = (state, timedOut) =>
                    {
                        if (token.IsCancellationRequested)
                            request.Abort();
                    };

                    // Waits on the token's handle with no time limit; the registration is removed
                    // when the task finishes, so the watcher does not outlive the request.
                    var cancelRegistration = ThreadPool.RegisterWaitForSingleObject(
                        token.WaitHandle,
                        cancelCallback,
                        null,
                        Timeout.Infinite,
                        true);

                    completionSource.Task.ContinueWith(_ => cancelRegistration.Unregister(null));
                }
            }

            return completionSource.Task;
        }
    }
}
