/*
 * Downloads files over HTTPS into memory and commits each one to its destination through a
 * temporary file, reporting progress for each file and for all files together. DownloadFiles
 * starts one DownloadFile task per entry, and a static semaphore shared by every instance lets
 * only one transfer run at a time. Each transfer sets the authorization header when a token is
 * present and streams the body in 128 KB reads. Each chunk is added to the shared byte totals
 * under a static write lock before DownloadProgressChanged is called. GetComponentHash uses the
 * same gate and header setup to fetch a short text body.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace ElraLia.Core
{
    public class HTTPSDownload : IDisposable
    {
        /// <summary>
        /// Each instance has one client, which Dispose releases. Its default headers change before
        /// each request, so they are set only while the gate is held.
        /// </summary>
        private readonly HttpClient mClient;
        private readonly HTTPSAuthorization mAuthorization;
        /// <summary>
        /// Every GetAsync, ReadAsync and commit receives this token, so cancelling it ends the
        /// current transfer and the catch block removes the temporary file.
        /// </summary>
        private readonly CancellationToken mCancel;
        private readonly IProgress<ProgressStateDownUp> mProgress;

        /// <summary>
        /// Static, so every instance shares this lock and ClientGate. Each call holds ClientGate for
        /// its whole run, so only one runs at a time, and takes write briefly for header and
        /// counter changes.
        /// </summary>
        static readonly ReaderWriterLockSlim ClientLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        /// <summary>
        /// The initial and maximum count are both 1, so a second caller waits asynchronously until
        /// the first releases it in its finally block.
        /// </summary>
        static readonly SemaphoreSlim ClientGate = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Sum of bytes read by every download on this instance. Divided by the expected total
        /// below, it gives the overall fraction.
        /// </summary>
        double mTotalBytesReceivedAllThreads;

        /// <summary>
        /// Grows only when a response reports a positive Content-Length. A download without a
        /// length adds received bytes but no expected bytes.
        /// </summary>
        double mTotalBytesToReceiveAllThreads;

        public HTTPSDownload(HTTPSAuthorization auth, CancellationToken cancel, IProgress<ProgressStateDownUp> progress = null)
        {
            // Automatic lets the handler offer available client certificates without the caller
            // selecting one.
            mClient        = new HttpClient(new HttpClientHandler() { ClientCertificateOptions = ClientCertificateOption.Automatic });
            mAuthorization = auth;
            mCancel        = cancel;
            mProgress      = progress;
        }

        /// <summary>
        /// Called after every chunk. With 3 MB received out of 12 MB expected overall, the overall
        /// value is 0.25. Before any length is known the overall value is 0.
        /// </summary>
        public void DownloadProgressChanged(DownloadInfo downloadInfo, Int64 bytesReceived, Int64 totalBytesToReceive)
        {
            // With no progress sink nothing is computed.
            if (mProgress == null) { return; }

            var overallPercent = mTotalBytesToReceiveAllThreads > 0 ? mTotalBytesReceivedAllThreads / mTotalBytesToReceiveAllThreads : 0;

            var progress = new ProgressStateDownUp()
            {
                ProgressTitle         = Localization.DownloadProgress,
                OverallPrompt         = Localization.Downloading,
                OverallMin            = 0,
                OverallMax            = 100,
                OverallPercent        = overallPercent,
                OverallIsIndeterminate = false,
                ProgressDetail        = String.Empty
            };

            var currentTime = DateTime.UtcNow;
            // Fraction of this file received, so 3 MB of 12 MB gives 0.25. With no known length
            // the double division yields positive infinity, which makes the projected duration
            // below 0, so the expected finish equals the start.
            var downloadSpeed = (double)bytesReceived / totalBytesToReceive;
            // Elapsed seconds divided by the fraction done is the projected total duration. After
            // 10 s at 0.25 that is 40 s, and it is added to the start time below.
            var estEndTime = (currentTime - downloadInfo.Start).TotalSeconds / downloadSpeed;

            // Picks one of four display slots from the download number. Number 6 gives 6 % 4 + 1 =
            // 3, so slot 3 is filled and the other slots keep their defaults in this report.
            switch (downloadInfo.DownloadNumber % 4 + 1)
            {
                case 1:
                    progress.DownUp1Prompt          = String.Format(Localization.DownloadingFormat, downloadInfo.Destination.Name);
                    progress.DownUp1ExpectedFinish  = downloadInfo.Start.AddSeconds(estEndTime);
                    progress.DownUp1Min             = 0;
                    progress.DownUp1Max             = 100;
                    progress.DownUp1Percent         = downloadSpeed;
                    // The slot is indeterminate only when the response gave no Content-Length.
                    progress.DownUp1IsIndeterminate = totalBytesToReceive == 0;
                    break;
                case 2:
                    progress.DownUp2Prompt          = String.Format(Localization.DownloadingFormat, downloadInfo.Destination.Name);
                    progress.DownUp2ExpectedFinish  = downloadInfo.Start.AddSeconds(estEndTime);
                    progress.DownUp2Min             = 0;
                    progress.DownUp2Max             = 100;
                    progress.DownUp2Percent         = downloadSpeed;
                    progress.DownUp2IsIndeterminate = totalBytesToReceive == 0;
                    break;
                case 3:
                    progress.DownUp3Prompt          = String.Format(Localization.DownloadingFormat, downloadInfo.Destination.Name);
                    progress.DownUp3ExpectedFinish  = downloadInfo.Start.AddSeconds(estEndTime);
                    progress.DownUp3Min             = 0;
                    progress.DownUp3Max             = 100;
                    progress.DownUp3Percent         = downloadSpeed;
                    progress.DownUp3IsIndeterminate = totalBytesToReceive == 0;
                    break;
                case 4:
                    progress.DownUp4Prompt          = String.Format(Localization.DownloadingFormat, downloadInfo.Destination.Name);
                    progress.DownUp4ExpectedFinish  = downloadInfo.Start.AddSeconds(estEndTime);
                    progress.DownUp4Min             = 0;
                    progress.DownUp4Max             = 100;
                    progress.DownUp4Percent         = downloadSpeed;
                    progress.DownUp4IsIndeterminate = totalBytesToReceive == 0;
                    break;
            }

            // Report is called on the downloading thread after every chunk. How it reaches a UI
            // depends on the IProgress implementation passed in.
            mProgress.Report(progress);
        }

        /// <summary>
        /// Every download is started before any is awaited; ClientGate lets them run one at a time.
        /// WhenAll rethrows only after all of them have finished.
        /// </summary>
        public async Task DownloadFiles(ConcurrentBag<DownloadInfo> infos)
        {
            var tasks = new ConcurrentBag<Task>();
            // Each call runs synchronously until its first incomplete await, so this loop only
            // queues the downloads behind the gate.
            foreach (var info in infos)  { tasks.Add(DownloadFile(info)); }
            await Task.WhenAll(tasks);
        }

        public async Task DownloadFile(DownloadInfo info)
        {
            // Temporary path used as the source when committing. Nothing in this method writes to
            // it directly, so the catch block deletes it only if it exists.
            var tmpInfo = new FileInfo(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
            // Awaited before the try, so the Release in finally runs only for a caller that
            // actually entered the gate.
            await ClientGate.WaitAsync();
            try
            {
                // Headers are set only when a token exists. Otherwise, whatever an earlier call
                // left on this client stays in place.
                if (!String.IsNullOrWhiteSpace(mAuthorization.Token))
                {
                    ClientLock.EnterWriteLock();
                    try
                    {
                        // From here on, every request from this client carries Expect:
                        // 100-continue.
                        mClient.DefaultRequestHeaders.ExpectContinue = true;
                        // Parse takes the whole header value, scheme and parameter, from the token
                        // string and throws FormatException if it is not valid.
                        mClient.DefaultRequestHeaders.Authorization = AuthenticationHeaderValue.Parse(mAuthorization.Token);
                    }
                    finally { ClientLock.ExitWriteLock(); }
                }
                using (new EnforceSecurityProtocol())
                {
                    // ResponseHeadersRead returns as soon as headers arrive, so the body is read
                    // as a stream below rather than buffered first.
                    using (var response = await mClient.GetAsync(info.Source, HttpCompletionOption.ResponseHeadersRead, mCancel))
                    {
                        // A non-success status throws HttpRequestException here, before anything
                        // is added to the totals.
                        response.EnsureSuccessStatusCode();
                        using (var stream = await response.Content.ReadAsStreamAsync())
                        {
                            using (var sink = new MemoryStream())
                            {
                                var buffer = new Byte[128 * 1024];
                                // A missing Content-Length becomes 0, which leaves this file out
                                // of the expected total.
                                long totalBytesToReceive = response.Content?.Headers?.ContentLength ?? 0;
                                if (totalBytesToReceive > 0)
                                {
                                    ClientLock.EnterWriteLock();
                                    try { mTotalBytesToReceiveAllThreads += totalBytesToReceive; }
                                    finally { ClientLock.ExitWriteLock(); }
                                }
                                long bytesReceived = 0;
                                while (true)
                                {
                                    // Returns 0 only at end of stream, which ends the loop.
                                    var result = await stream.ReadAsync(buffer, 0, buffer.Length, mCancel);
                                    if (result > 0)
                                    {
                                        sink.Write(buffer, 0, result);
                                        bytesReceived += result;
                                        // The static write lock serializes this update with header
                                        // changes made by every instance.
                                        ClientLock.EnterWriteLock();
                                        try { mTotalBytesReceivedAllThreads += result; }
                                        finally { ClientLock.ExitWriteLock(); }
                                        // Passes this file's running count, not the chunk size.
                                        DownloadProgressChanged(info, bytesReceived, totalBytesToReceive);
                                    }
                                    else { break; }
                                }
                                // The whole body, held in memory, is committed to the destination
                                // by way of the temporary file.
                                var promoteInfo = new PromoteFileState { src = tmpInfo, dst = info.Destination };
                                await FileSystem.CommitDataToFile(sink, promoteInfo, mCancel);
                            }
                        }
                    }
                }
            }
            catch
            {
                // Runs for any failure, including cancellation and HTTP errors. The bare throw
                // below rethrows the original exception with its stack trace.
                if (tmpInfo.Exists)
                {
                    // A failed delete is ignored, so the original exception, not the delete error,
                    // reaches the caller.
                    try { tmpInfo.Delete(); }
                    catch { }
                }
                throw;
            }
            finally { ClientGate.Release(); }
        }

        public async Task<String> GetComponentHash(Uri url)
        {
            if (url.Scheme != "https") { url = new Uri("https" + url.AbsoluteUri.Substring(url.Scheme.Length)); }
            await ClientGate.WaitAsync();
            try
            {
                if (!String.IsNullOrWhiteSpace(mAuthorization.Token))
                {
                    ClientLock.EnterWriteLock();
                    try { mClient.DefaultRequestHeaders.Authorization = AuthenticationHeaderValue.Parse(mAuthorization.Token); }
                    finally { ClientLock.ExitWriteLock(); }
                }
                using (new EnforceSecurityProtocol())
                {
                    // ResponseContentRead buffers the full body before returning, which the string
                    // read below relies on.
                    using (var response = await mClient.GetAsync(url, HttpCompletionOption.ResponseContentRead, mCancel))
                    {
                        response.EnsureSuccessStatusCode();
                        return await response.Content.ReadAsStringAsync();
                    }
                }
            }
            finally { ClientGate.Release(); }
        }

        /// <summary>
        /// Disposes only the client. The static gate and lock live for the whole process.
        /// </summary>
        public void Dispose() => mClient?.Dispose();
    }
}
