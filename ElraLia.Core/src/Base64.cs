/*
 * Converts between Base64 text and streams, strings, byte arrays and files, treating decoded text
 * as UTF-8. Stream inputs are read fully into memory before conversion. ConvertFromBase64ToFile
 * writes through a temporary file and FileSystem.CommitDataToFile, so an existing destination is
 * kept as a numbered backup.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace ElraLia.Core
{
    public static class Base64
    {
        /// <summary>
        /// Encodes src from its current position to the end; src is neither rewound nor disposed.
        /// </summary>
        public static string ConvertToBase64(Stream src)
        {
            var buffer = new byte[64 * 1024];

            using (var base64 = new MemoryStream())
            {
                int chunk;
                while ((chunk = src.Read(buffer, 0, buffer.Length)) > 0)
                    base64.Write(buffer, 0, chunk);

                return Convert.ToBase64String(base64.ToArray());
            }
        }

        public static string ConvertToBase64(string src) => Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(src));

        /// <summary>
        /// Disposing the StreamReader also closes base64.
        /// </summary>
        public static string ConvertFromBase64(Stream base64)
        {
            using (var reader = new StreamReader(base64, System.Text.Encoding.UTF8))
                return System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(reader.ReadToEnd()));
        }

        public static string ConvertFromBase64(string base64) => System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(base64));

        public static byte[] ConvertFromBase64ToBytes(Stream base64)
        {
            using (var reader = new StreamReader(base64, System.Text.Encoding.UTF8))
                return Convert.FromBase64String(reader.ReadToEnd());
        }

        public static byte[] ConvertFromBase64ToBytes(string base64) => Convert.FromBase64String(base64);

        /// <summary>
        /// Splits the encoded file into lines of lineLength characters, each wrapped in linePrefix
        /// and linePostfix and ended with Environment.NewLine. Example: 200 encoded characters with
        /// the default 80 give lines of 80, 80 and 40.
        /// </summary>
        public static string ConvertFileToBase64(FileInfo src, int lineLength = 80, string linePrefix = @"", string linePostfix = @"")
        {
            using (var reader = src.OpenRead())
            {
                string encodedBase64 = ConvertToBase64(reader);

                var encodedSegments = new System.Text.StringBuilder();

                for (int iFirstChar = 0; iFirstChar < encodedBase64.Length; iFirstChar += lineLength)
                {
                    var charCount = (iFirstChar + lineLength < encodedBase64.Length) ? lineLength : (encodedBase64.Length - iFirstChar);

                    var encodedSegment = encodedBase64.Substring(iFirstChar, charCount);

                    encodedSegments.AppendLine($@"{linePrefix}{encodedSegment}{linePostfix}");
                }

                return encodedSegments.ToString();
            }
        }

        public static async Task ConvertFromBase64ToFile(string src, FileInfo dst)
        {
            var bytes = ConvertFromBase64ToBytes(src);

            using (var sink = new MemoryStream(bytes))
            {
                // The random temp path is the staging file; CommitDataToFile deletes it on
                // failure, and AppendMoveAndDelete moves or copies it into dst.
                var temp = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                var fileCycler = new PromoteFileState { src = new FileInfo(temp), dst = dst, order = CycleOrder.AppendMoveAndDelete };

                await FileSystem.CommitDataToFile(sink, fileCycler, null);
            }
        }
    }
}
