/*
 * Gzip-compresses and decompresses streams and serialized objects entirely in memory. Each method
 * returns or reads a MemoryStream rewound to position 0. leaveOpen on the GZipStream keeps the
 * output buffer usable after the gzip wrapper is disposed, and that disposal is what writes the
 * gzip trailer.
 */
using System;
using System.IO;

using System.IO.Compression;
using System.Threading.Tasks;

namespace ElraLia.Core
{
    public static class Compression
    {
        /// <summary>
        /// Copies src from its current position; src is left open.
        /// </summary>
        public static async Task<Stream> CompressStreamAsync(Stream src)
        {
            var compressed = new MemoryStream();
            using (var gzip = new GZipStream(compressed, CompressionMode.Compress, true))
                await src.CopyToAsync(gzip);
            compressed.Position = 0;
            return compressed;
        }

        public static async Task<Stream> DecompressStreamAsync(Stream compressed)
        {
            var decompressed = new MemoryStream();
            using (var gzip = new GZipStream(compressed, CompressionMode.Decompress, true))
                await gzip.CopyToAsync(decompressed);
            decompressed.Position = 0;
            return decompressed;
        }

        public static async Task<Stream> CompressObjectAsync<T>(string key, T value)
        {
            var compressed = new MemoryStream();
            using (var sink = Utils.SerializeToStream(value))
            using (var gzip = new GZipStream(compressed, CompressionMode.Compress, true))
                await sink.CopyToAsync(gzip);

            compressed.Position = 0;
            return compressed;
        }

        /// <summary>
        /// Disposing this GZipStream also disposes compressed, so the caller's stream is closed
        /// after the call.
        /// </summary>
        public static async Task<T> RehydrateCompressedObjectAsync<T>(Stream compressed)
        {
            using (var decompressed = new MemoryStream())
            {
                using (var gzip = new GZipStream(compressed, CompressionMode.Decompress))
                    await gzip.CopyToAsync(decompressed);

                decompressed.Position = 0;

                return Utils.DeserializeFromStream<T>(decompressed);
            }
        }
    }
}
