/*
 * Uploads local files by HTTPS POST, streaming each one through a content class that reports
 * progress per chunk. UploadFiles starts one UploadFile task per entry, and a static semaphore
 * lets only one post run at a time across all instances. UploadFile forces the https scheme, sets
 * authorization headers when a token is present, wraps the opened file in
 * ProgressableStreamUploadContent with a 16 MB buffer, and reports start and completion around the
 * post. The content class copies the file to the request stream on a thread-pool task and reports
 * each chunk's size against the file length.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace ElraLia.Core
{
    public class UploadInfo
    {
        public Int32 UploadNumber;
        public FileInfo Source;
        public Uri Destination;
        /// <summary>
        /// Set in UTC when the object is created, not when the post begins.
        /// </summary>
        public DateTime Start = DateTime.UtcNow;

        public UploadInfo()
        {
        }
    }
    public class HTTPSUpload : IDisposable
    {
        private readonly HttpClient mClient;
        private readonly HTTPSAuthorization mAuthorization;
        /// <summary>
        /// When this is null, posts are sent without a token and cannot be cancelled.
        /// </summary>
        private readonly CancellationToken? mCancel;
        private readonly IProgress<ProgressState> mProgress;

        public HTTPSUpload(HTTPSAuthorization auth, CancellationToken? cancel, IProgress<ProgressState> progress = null)
        {
            mClient        = new HttpClient(new HttpClientHandler() { ClientCertificateOptions = ClientCertificateOption.Automatic });
            mAuthorization = auth;
            mCancel        = cancel;
            // A null argument is replaced by a Progress instance with no handler, so the value
            // passed on is never null.
            mProgress      = progress ?? new Progress<ProgressState>();
        }

        /// <summary>
        /// Static, so all upload instances share one lock and one gate.
        /// </summary>
        static readonly ReaderWriterLockSlim ClientLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        static readonly SemaphoreSlim ClientGate = new SemaphoreSlim(1, 1);

        /// <summary>
        /// All uploads are started before the await; ClientGate lets them post one at a time.
        /// WhenAll rethrows after every one has finished.
        /// </summary>
        public async Task UploadFiles(ConcurrentBag<UploadInfo> infos)
        {
            var tasks = new ConcurrentBag<Task>();
            foreach (var info in infos) { tasks.Add(UploadFile(info)); }
            await Task.WhenAll(tasks);
        }

        public async Task UploadFile(UploadInfo info)
        {
            if (info.Destination.Scheme != "https") { info.Destination = new Uri("https" + info.Destination.AbsoluteUri.Substring(info.Destination.Scheme.Length)); }
            // Awaited before the try, so the Release in finally matches a completed wait.
            await ClientGate.WaitAsync();
            try
            {
                if (!String.IsNullOrWhiteSpace(mAuthorization.Token))
                {
                    ClientLock.EnterWriteLock();
                    try
                    {
                        mClient.DefaultRequestHeaders.ExpectContinue = true;
                        mClient.DefaultRequestHeaders.Authorization = AuthenticationHeaderValue.Parse(mAuthorization.Token);
                    }
                    finally { ClientLock.ExitWriteLock(); }
                }

                using (var stream = info.Source.OpenRead())
                {
                    // Each read and each progress report covers at most 16 MB.
                    using (var content = new ProgressableStreamUploadContent(stream, 16 * 1024 * 1024, info, mProgress))
                    {
                        ProgressMessages.UploadStarting(mProgress);
                        using (new EnforceSecurityProtocol())
                        {
                            // The nullable token decides which PostAsync overload is used.
                            if (mCancel != null)
                            {
                                // A non-success status throws, which skips UploadComplete; the
                                // gate is still released in finally.
                                using (var response = await mClient.PostAsync(info.Destination, content, (CancellationToken)mCancel)) { response.EnsureSuccessStatusCode(); }
                            }
                            else
                            {
                                using (var response = await mClient.PostAsync(info.Destination, content)) { response.EnsureSuccessStatusCode(); }
                            }
                        }
                        ProgressMessages.UploadComplete(mProgress);
                    }
                }
            }
            finally { ClientGate.Release(); }
        }

        public void Dispose() => mClient?.Dispose();
    }

    /// <summary>
    /// HttpContent that writes a source stream into the request body and reports progress after
    /// each block.
    /// </summary>
    class ProgressableStreamUploadContent : HttpContent
    {
        /// <summary>
        /// Buffer size used by the three-argument constructor: 64 KB.
        /// </summary>
        private const Int32 kDefaultBufferSize = 65536;

        private readonly Stream mContent;

        private readonly Int32 mBufferSize;

        /// <summary>
        /// Set by the first serialization. Any later one must rewind the source.
        /// </summary>
        private Boolean mContentConsumed;

        private readonly UploadInfo mUploadInfo;
        private readonly IProgress<ProgressState> mProgress;

        public ProgressableStreamUploadContent(Stream content, UploadInfo uploadInfo, IProgress<ProgressState> progress) : this(content, kDefaultBufferSize, uploadInfo, progress)
        {
        }

        public ProgressableStreamUploadContent(Stream content, Int32 bufferSize, UploadInfo uploadInfo, IProgress<ProgressState> progress)
        {
            mContent    = content;
            mBufferSize = bufferSize;
            mUploadInfo = uploadInfo;
            mProgress   = progress;
        }

        protected override Task SerializeToStreamAsync(Stream stream, TransportContext context)
        {
            PrepareContent();
            // The copy uses blocking Read and Write on a thread-pool thread. The using block
            // disposes the source once the copy ends, and the returned task completes then.
            return Task.Run(() =>
            {
                using (mContent)
                {
                    var buffer                = new Byte[mBufferSize];
                    // Read once before the loop. Each report passes the chunk length with this
                    // fixed total, so a 40 MB file read in 16 MB blocks reports 16, 16 and 8 MB
                    // against 40 MB.
                    long totalBytesToTransfer = mContent.Length;

                    while (true)
                    {
                        var length = mContent.Read(buffer, 0, buffer.Length);
                        if (length <= 0) { break; }
                        stream.Write(buffer, 0, length);
                        ProgressMessages.UploadProgressChanged(mProgress, mUploadInfo, length, totalBytesToTransfer);
                    }
                }
            });
        }

        protected override Boolean TryComputeLength(out Int64 length)
        {
            // Reporting a length lets HttpClient send a Content-Length header instead of chunked
            // encoding. This needs a source stream that supports Length.
            length = mContent.Length;
            return true;
        }

        protected override void Dispose(Boolean disposing)
        {
            // The source is disposed only through Dispose, not from a finalizer.
            if (disposing) { mContent?.Dispose(); }
            base.Dispose(disposing);
        }

        private void PrepareContent()
        {
            // The first call only marks the content as consumed. Later calls rewind a seekable
            // source, or throw InvalidOperationException if it cannot seek.
            if (mContentConsumed)
            {
                if (!mContent.CanSeek) { throw new InvalidOperationException(); }
                mContent.Position = 0;
            }
            mContentConsumed = true;
        }
    }
}
