/*
 * Provides a static wrapper over the process-wide MemoryCache.Default and a cache that also writes
 * each entry to a gzip file on disk. PersistedMemCache.Add stores the value in memory, then
 * serializes it, optionally encrypts it with a 32-byte key, compresses it and commits it through a
 * temporary file. The file sits under folders derived from a hash of the key. Get checks memory
 * first and, on a miss, reads the file back through the reverse steps and puts the result into
 * memory. Contains and Remove touch only memory, while RemoveBackingStore deletes the file.
 */
using System;
using System.IO;
using System.Runtime.Caching;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Text;
using System.IO.Compression;

namespace ElraLia.Core
{
    public static class MemCache
    {
        /// <summary>
        /// MemoryCache.Add leaves an existing entry untouched, so adding a present key keeps the
        /// old value and expiration.
        /// </summary>
        public static void Add<T>(string key, T value, DateTime expiration)  => MemoryCache.Default.Add(key, value, expiration);
        /// <summary>
        /// Returns null both for a missing key and for a value that is not a T.
        /// </summary>
        public static T Get<T>(String key) where T : class                  => MemoryCache.Default[key] as T;
        public static void Remove(string key)                               => MemoryCache.Default.Remove(key);
        /// <summary>
        /// The indexer returns null for a missing or expired key.
        /// </summary>
        public static bool Contains(string key)                             => MemoryCache.Default[key] != null;
    }

    public class PersistedMemCache : IMemCache
    {
        private readonly DirectoryInfo mCacheDirectory;

        private readonly CancellationToken? mCancel;

        private readonly DateTime mDefaultExpiration;

        public PersistedMemCache(string relpath)
        {
            // The default location is local application data, then a folder named after the
            // running process, then relpath; a null relpath is treated as empty.
            mCacheDirectory    = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Process.GetCurrentProcess().ProcessName, relpath ?? String.Empty));
            mCancel            = null;
            mDefaultExpiration = DateTime.MaxValue.ToUniversalTime();
        }

        public PersistedMemCache(DirectoryInfo directory, DateTime? defaultExpiration, CancellationToken? cancel)
        {
            mCacheDirectory    = directory;
            mCancel            = cancel;
            // Without an expiration, entries added with a null expiration, and every entry
            // reloaded from disk, last until removed or evicted.
            mDefaultExpiration = defaultExpiration ?? DateTime.MaxValue.ToUniversalTime();
        }

        public DirectoryInfo CacheDirectory => mCacheDirectory;

        /// <summary>
        /// Splits the key's hash string into folder levels of 8 characters each. A 16-character
        /// hash abcdefgh12345678 gives abcdefgh, a separator, then 12345678.
        /// </summary>
        private String GetSubDirectories(String token)
        {
            var hash = SHA1.CreateHash(token).ToCharArray();
            var sb   = new StringBuilder();
            for (Int32 i = 0; i < hash.Length; i++)
            {
                var c = hash[i];
                if (i > 0 && i % 8 == 0) { sb.Append(Path.DirectorySeparatorChar); }
                sb.Append(c);
            }

            return sb.ToString();
        }

        private async Task PersistCacheValueAsync<T>(String key, T value, Byte[] encryptionKey = null)
        {
            // Only 32-byte keys are accepted, the key size AES-256 uses; null means no encryption.
            if (encryptionKey != null && encryptionKey.Length != 32) { throw new ArgumentOutOfRangeException($"Encryption key length must be { 32 } bytes"); }
            using (var compressed = new MemoryStream())
            {
                using (var rawStream = Utils.SerializeToStream(value))
                {
                    if (encryptionKey != null)
                    {
                        using (var cipher = AES256.Encrypt(rawStream, encryptionKey))
                        {
                            // leaveOpen is true, so disposing the gzip stream writes its final
                            // block but keeps the MemoryStream usable for the Seek and commit
                            // below.
                            using (var gzip = new GZipStream(compressed, CompressionMode.Compress, true))
                            {
                                // Uses a 1 MB copy buffer when a token is present. The overload
                                // without a token uses the default buffer size.
                                if (mCancel != null) { await cipher.CopyToAsync(gzip, 1048576, (CancellationToken)mCancel); }
                                else { await cipher.CopyToAsync(gzip); }
                            }
                        }
                    }
                    else
                    {
                        using (var gzip = new GZipStream(compressed, CompressionMode.Compress, true))
                        {
                            if (mCancel != null) { await rawStream.CopyToAsync(gzip, 1048576, (CancellationToken)mCancel); }
                            else { await rawStream.CopyToAsync(gzip); }
                        }
                    }
                }

                // Rewound so the commit reads the compressed bytes from the start.
                compressed.Seek(0, SeekOrigin.Begin);
                var pst = new PromoteFileState
                {
                    src   = new FileInfo(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())),
                    dst   = new FileInfo(Path.Combine(CacheDirectory.FullName, GetSubDirectories(key), key + ".gz")),
                    order = CycleOrder.GetSha1ThenWrite
                };
                await FileSystem.CommitDataToFile(compressed, pst, mCancel);
            }
        }

        private async Task<T> RehydrateCacheValueAsync<T>(String key, Byte[] encryptionKey = null)
        {
            if (encryptionKey != null && encryptionKey.Length != 32) { throw new ArgumentOutOfRangeException($"Encryption key length must be { 32 } bytes"); }
            // Builds the same path as PersistCacheValueAsync, so a value is found only under the
            // key it was written with.
            var fi = new FileInfo(Path.Combine(mCacheDirectory.FullName, GetSubDirectories(key), key + ".gz"));
            if (fi.Exists)
            {
                using (var decompressed = new MemoryStream())
                {
                    using (var compressed = fi.OpenRead())
                    {
                        // Reverses the write: decompress first, then decrypt if a key is given,
                        // then deserialize.
                        using (var gzip = new GZipStream(compressed, CompressionMode.Decompress))
                        {
                            if (mCancel != null) { await gzip.CopyToAsync(decompressed, 1048576, (CancellationToken)mCancel); }
                            else { await gzip.CopyToAsync(decompressed); }
                        }
                    }
                    decompressed.Seek(0, SeekOrigin.Begin);

                    // Returning from inside the using blocks still disposes every stream.
                    if (encryptionKey == null) { return Utils.DeserializeFromStream<T>(decompressed); }
                    else
                    {
                        using (var raw = AES256.Decrypt(decompressed, encryptionKey))
                        {
                            raw.Seek(0, SeekOrigin.Begin);
                            return Utils.DeserializeFromStream<T>(raw);
                        }
                    }
                }
            }
            // With no file this returns default(T), which is null for the reference types Get
            // allows.
            return default;
        }

        public async Task Add<T>(String key, T value, DateTime? expiration, Byte[] encryptionKey = null)
        {
            // Set replaces any existing entry, unlike MemCache.Add. The memory entry is in place
            // before the disk write starts.
            MemoryCache.Default.Set(key, value, expiration ?? mDefaultExpiration);
            // If persisting throws, the value stays in memory but not on disk.
            await PersistCacheValueAsync(key, value, encryptionKey);
        }

        /// <summary>
        /// Checks memory only, so a value stored only on disk reports false until Get reloads it.
        /// </summary>
        public bool Contains(String key) => MemCache.Contains(key);

        public async Task<T> Get<T>(String key, Byte[] encryptionKey = null) where T : class
        {
            var retVal = MemCache.Get<T>(key);
            if (retVal == null)
            {
                retVal = await RehydrateCacheValueAsync<T>(key, encryptionKey);
                if (retVal != null)
                {
                    // Reloaded values get the default expiration, not the one passed to the
                    // original Add. The read-back returns whatever the cache holds, which is an
                    // existing entry if another caller stored one first, since Add does not
                    // replace it.
                    MemCache.Add(key, retVal, mDefaultExpiration);
                    retVal = MemCache.Get<T>(key);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Removes from memory only. The file stays, so the next Get reloads the value.
        /// </summary>
        public void Remove(String key) => MemCache.Remove(key);

        public void RemoveBackingStore(String key)
        {
            var keyFileInfo = new FileInfo(Path.Combine(CacheDirectory.FullName, GetSubDirectories(key), key + ".gz"));
            // The delete runs on a separate task, and the method returns without waiting for it.
            if (keyFileInfo.Exists) { try { Task.Factory.StartNew(() => { keyFileInfo.Delete();}); } catch { } }
        }
    }
}
