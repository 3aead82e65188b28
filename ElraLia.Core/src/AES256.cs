/*
 * Encrypts and decrypts whole streams in memory with AES-256 in CBC mode with PKCS7 padding, and
 * authenticates the result with HMAC-SHA256 keyed by the same 32-byte key. Encrypt writes a fresh
 * IV and the ciphertext, then has ApplyHMAC append a 32-byte tag computed over both. Decrypt
 * reverses this: it calls VerifyHMAC first, reads the IV, cuts the tag off with RemoveHMAC and
 * decrypts the rest. The public methods restore the caller's stream position when it can seek and
 * return a new MemoryStream at position 0, with data moved in 64 KiB chunks through
 * NonClosingCryptoStream.
 */
using System;
using System.IO;

using System.Security.Cryptography;
using System.Text;

namespace ElraLia.Core
{
    public static class AES256
    {
        public const int KEY_SIZE = 32;              // divide 256 bits by 8 to get number of bytes
        private const int IV_SIZE = 16;             // from RFC 3602

        /// <summary>
        /// Fills a KEY_SIZE (32-byte) buffer from the system cryptographic random number generator,
        /// which is the only key length Encrypt and Decrypt accept.
        /// </summary>
        public static byte[] GenerateRandomCryptographicKey()
        {
            using (var generator = new RNGCryptoServiceProvider())
            {
                var result = new byte[KEY_SIZE];
                generator.GetBytes(result);
                return result;
            }
        }

        /// <summary>
        /// Reads src from its current position to the end and returns a new stream laid out as IV
        /// (16 bytes), ciphertext, HMAC tag (32 bytes). Example: 100 bytes of input pad to 112
        /// bytes of ciphertext, so the result is 16 + 112 + 32 = 160 bytes. Throws
        /// ArgumentOutOfRangeException for a null or empty src or for a key that is not exactly 32
        /// bytes.
        /// </summary>
        public static Stream Encrypt(Stream src, byte[] encryptionKey)
        {
            // Captured before validation so the finally block can put a seekable src back where
            // the caller left it, even when an exception is thrown; a null src records 0.
            var initialSrcPosition = src?.Position ?? 0;
            try
            {
                if ((src == null) || (src.Length < 1))
                    throw new ArgumentOutOfRangeException();
                if ((encryptionKey == null) || (encryptionKey.Length != KEY_SIZE))
                    throw new ArgumentOutOfRangeException($@"Encryption key length must be {KEY_SIZE} bytes");

                using (var provider = new AesCryptoServiceProvider())
                {
                    provider.Key = encryptionKey;
                    provider.Mode = CipherMode.CBC;
                    provider.Padding = PaddingMode.PKCS7;

                    try
                    {
                        // AES uses a 16-byte block, so the generated IV should match IV_SIZE; the
                        // check keeps the header written below exactly IV_SIZE bytes, which
                        // Decrypt relies on when it reads the IV back.
                        if (provider.IV.Length != IV_SIZE)
                            throw new NotImplementedException();

                        // Not disposed here, because the caller receives it as the return value.
                        var dest = new MemoryStream();

                        // Reading provider.IV without setting it yields a randomly generated IV,
                        // so each call encrypts with a fresh one; it goes first, in plain form,
                        // ahead of the ciphertext.
                        dest.Write(provider.IV, 0, IV_SIZE);

                        using (ICryptoTransform transform = provider.CreateEncryptor())
                        {
                            // NonClosingCryptoStream leaves dest open when disposed, so the HMAC
                            // step and the returned stream can still use it.
                            using (var cryptoStream = new NonClosingCryptoStream(dest, transform, CryptoStreamMode.Write))
                            {
                                try
                                {
                                    // leaveOpen true on both wrappers means disposing them neither
                                    // closes src nor the crypto stream; the loop copies until
                                    // ReadBytes returns an empty array at the end of src.
                                    using (var dstWriter = new BinaryWriter(cryptoStream, Encoding.UTF8, true))
                                    using (var srcReader = new BinaryReader(src, Encoding.UTF8, true))
                                    {
                                        for (; ; )
                                        {
                                            var data = srcReader.ReadBytes(64 * 1024);
                                            if (data.Length == 0)
                                                break;
                                            dstWriter.Write(data);
                                        }
                                    }
                                    // Emits the final PKCS7-padded block, so the ciphertext is
                                    // complete before dest is hashed; a whole extra 16-byte block
                                    // is added when the input length is already a multiple of 16.
                                    if (!cryptoStream.HasFlushedFinalBlock)
                                        cryptoStream.FlushFinalBlock();
                                }
                                finally
                                {
                                    cryptoStream.Clear();
                                }
                            }
                        }

                        // Hashes dest from offset 0 (IV plus ciphertext) and appends the tag at
                        // its end; ApplyHMAC restores dest's position afterwards, so the seek
                        // below is still needed before returning.
                        ApplyHMAC(dest, encryptionKey);

                        dest.Seek(0, SeekOrigin.Begin);

                        return dest;
                    }
                    finally
                    {
                        provider.Clear();
                    }
                }
            }
            finally
            {
                if ((src != null) && src.CanSeek)
                    src.Position = initialSrcPosition;
            }
        }

        /// <summary>
        /// Expects the layout Encrypt produces and returns the plaintext in a new MemoryStream at
        /// position 0. Throws ArgumentOutOfRangeException for a null src, one shorter than 16 bytes
        /// or a wrong-size key, and InvalidOperationException when the tag does not match, which
        /// includes any input shorter than 48 bytes. src must be writable and allow SetLength,
        /// because the tag is cut off it in place.
        /// </summary>
        public static Stream Decrypt(Stream src, byte[] encryptionKey)
        {
            var initialSrcPosition = src?.Position ?? 0;
            try
            {
                if ((src == null) || (src.Length < IV_SIZE))
                    throw new ArgumentOutOfRangeException();
                if ((encryptionKey == null) || (encryptionKey.Length != KEY_SIZE))
                    throw new ArgumentOutOfRangeException($@"Encryption key length must be {KEY_SIZE} bytes");
                // Authentication runs before any decryption, so altered or wrongly keyed input is
                // rejected without reaching the cipher; VerifyHMAC leaves src's position as it
                // found it.
                if (!VerifyHMAC(src, encryptionKey))
                    throw new InvalidOperationException(@"Encrypted stream’s hash message authentication code (hmac) is not valid");

                using (AesCryptoServiceProvider provider = new AesCryptoServiceProvider())
                {
                    provider.Key = encryptionKey;
                    provider.Mode = CipherMode.CBC;
                    provider.Padding = PaddingMode.PKCS7;

                    var iv = new byte[IV_SIZE];
                    try
                    {
                        // The IV is read from src's current position, while the HMAC covers src
                        // from offset 0, so the two line up only when src starts at position 0.
                        src.Read(iv, 0, iv.Length);
                        provider.IV = iv;

                        // Shortens src by the 32-byte tag so the decrypt loop below stops at the
                        // end of the ciphertext; the caller's stream stays that much shorter after
                        // this call.
                        RemoveHMAC(src, encryptionKey);

                        var dstStream = new MemoryStream();

                        using (ICryptoTransform transform = provider.CreateDecryptor())
                        {
                            using (var cryptoStream = new NonClosingCryptoStream(dstStream, transform, CryptoStreamMode.Write))
                            {
                                try
                                {
                                    using (var dstWriter = new BinaryWriter(cryptoStream, Encoding.UTF8, true))
                                    using (var srcReader = new BinaryReader(src, Encoding.UTF8, true))
                                    {
                                        for (; ; )
                                        {
                                            var data = srcReader.ReadBytes(64 * 1024);
                                            if (data.Length == 0)
                                                break;
                                            dstWriter.Write(data);
                                        }
                                    }
                                    // Bad padding in the last block, as produced by a wrong key,
                                    // surfaces here as a CryptographicException.
                                    if (!cryptoStream.HasFlushedFinalBlock)
                                        cryptoStream.FlushFinalBlock();
                                }
                                finally
                                {
                                    cryptoStream.Clear();
                                }
                            }
                        }

                        dstStream.Seek(0, SeekOrigin.Begin);

                        return dstStream;
                    }
                    finally
                    {
                        // Wipes the local IV copy whether decryption succeeds or fails.
                        Array.Clear(iv, 0, iv.Length);
                        provider.Clear();
                    }
                }
            }
            finally
            {
                if ((src != null) && src.CanSeek)
                    src.Position = initialSrcPosition;
            }
        }

        /// <summary>
        /// Computes HMAC-SHA256 over the whole of src from offset 0 and writes the 32-byte tag
        /// where reading stopped, which is the end of src. src must be readable, writable and
        /// seekable, as Encrypt's MemoryStream is.
        /// </summary>
        private static void ApplyHMAC(Stream src, byte[] encryptionKey)
        {
            var initialSrcPosition = src?.Position ?? 0;
            try
            {
                if ((src == null) || (src.Length < IV_SIZE))
                    throw new ArgumentOutOfRangeException();
                if ((encryptionKey == null) || (encryptionKey.Length != KEY_SIZE))
                    throw new ArgumentOutOfRangeException($@"Encryption key length must be {KEY_SIZE} bytes");

                using (var provider = new HMACSHA256(encryptionKey))
                {
                    try
                    {
                        src.Position = 0;

                        using (var discardStream = new MemoryStream())
                        {
                            // HMACSHA256 serves as the ICryptoTransform: every byte written passes
                            // through the hash, the pass-through output lands in discardStream and
                            // is dropped, and after FlushFinalBlock provider.Hash holds the tag.
                            using (var cryptoStream = new NonClosingCryptoStream(discardStream, provider, CryptoStreamMode.Write))
                            {
                                try
                                {
                                    using (var dstWriter = new BinaryWriter(cryptoStream, Encoding.UTF8, true))
                                    using (var srcReader = new BinaryReader(src, Encoding.UTF8, true))
                                    {
                                        for (; ; )
                                        {
                                            var data = srcReader.ReadBytes(64 * 1024);
                                            if (data.Length == 0)
                                                break;
                                            dstWriter.Write(data);
                                        }
                                    }
                                    if (!cryptoStream.HasFlushedFinalBlock)
                                        cryptoStream.FlushFinalBlock();
                                }
                                finally
                                {
                                    cryptoStream.Clear();
                                }
                            }
                        }

                        src.Write(provider.Hash, 0, provider.Hash.Length);
                    }
                    finally
                    {
                        provider.Clear();
                    }
                }
            }
            finally
            {
                if ((src != null) && src.CanSeek)
                    src.Position = initialSrcPosition;
            }
        }

        /// <summary>
        /// Truncates src by the HMAC size in bytes (256 / 8 = 32) and returns the new length; the
        /// HMACSHA256 instance is created only to read HashSize.
        /// </summary>
        private static long RemoveHMAC(Stream src, byte[] encryptionKey)
        {
            if ((src == null) || (src.Length < IV_SIZE))
                throw new ArgumentOutOfRangeException();
            if ((encryptionKey == null) || (encryptionKey.Length != KEY_SIZE))
                throw new ArgumentOutOfRangeException($@"Encryption key length must be {KEY_SIZE} bytes");

            using (var provider = new HMACSHA256(encryptionKey))
            {
                try
                {
                    src.SetLength(src.Length - (provider.HashSize / 8));
                    return src.Length;
                }
                finally
                {
                    provider.Clear();
                }
            }
        }
        /// <summary>
        /// Returns false rather than throwing when src is too short to hold an IV and a tag (under
        /// 16 + 32 = 48 bytes) or when the stored tag differs from one recomputed over everything
        /// before it; throws for a null or under-16-byte src or a wrong-size key.
        /// </summary>
        private static bool VerifyHMAC(Stream src, byte[] encryptionKey)
        {
            var initialSrcPosition = src?.Position ?? 0;
            try
            {
                if ((src == null) || (src.Length < IV_SIZE))
                    throw new ArgumentOutOfRangeException();
                if ((encryptionKey == null) || (encryptionKey.Length != KEY_SIZE))
                    throw new ArgumentOutOfRangeException($@"Encryption key length must be {KEY_SIZE} bytes");

                using (var provider = new HMACSHA256(encryptionKey))
                {
                    try
                    {
                        var hashSize = provider.HashSize / 8;
                        if (src.Length < IV_SIZE + hashSize)
                            return false;

                        var expected = new byte[hashSize];
                        // The last 32 bytes of the stream are the stored tag.
                        src.Position = src.Length - hashSize;
                        src.Read(expected, 0, hashSize);

                        src.Position = 0;
                        var buffer = new byte[64 * 1024];
                        // Hashes only the bytes before the tag, in 64 KiB chunks; a read returning
                        // 0 ends the loop early.
                        var remaining = src.Length - hashSize;
                        while (remaining > 0)
                        {
                            var read = src.Read(buffer, 0, (int)Math.Min(buffer.Length, remaining));
                            if (read <= 0)
                                break;
                            provider.TransformBlock(buffer, 0, read, null, 0);
                            remaining -= read;
                        }
                        // An empty final block completes the hash so provider.Hash can be read.
                        provider.TransformFinalBlock(buffer, 0, 0);

                        byte[] hmac = provider.Hash;
                        if (hmac.Length != expected.Length)
                            return false;
                        // ORs together the XOR of every byte pair instead of returning at the
                        // first mismatch, so the comparison takes the same time wherever the tags
                        // differ.
                        int diff = 0;
                        for (int ii = 0; ii < Math.Min(hmac.Length, expected.Length); ++ii)
                            diff |= hmac[ii] ^ expected[ii];
                        return diff == 0;
                    }
                    finally
                    {
                        provider.Clear();
                    }
                }
            }
            finally
            {
                if ((src != null) && src.CanSeek)
                    src.Position = initialSrcPosition;
            }
        }
    }
}
