/*
 * Wraps CryptoStream so disposal flushes the final block but never closes the underlying stream;
 * if flushing throws, the stream is still disposed before the exception propagates.
 */
using System.IO;
using System.Security.Cryptography;

namespace ElraLia.Core
{
    internal class NonClosingCryptoStream : CryptoStream
    {
        public NonClosingCryptoStream(Stream stream, ICryptoTransform transform, CryptoStreamMode mode)
            : base(stream, transform, mode) { }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!HasFlushedFinalBlock)
                    FlushFinalBlock();
            }
            catch
            {
                base.Dispose(false);
                throw;
            }

            base.Dispose(false);
        }
    }
}
