/*
 * Gzip-compresses an XML byte array in memory and writes the compressed bytes to a file in the
 * temp folder. The file is named from the job code and the current tick count, and the save is
 * logged. One overload hands back the compressed bytes and the other hands back the file path.
 * Both return true whenever they complete, and any I/O exception is left to the caller.
 */
using TalvoNix.CommonStrings;
using TalvoNix.UtilityServices.Configuration;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;

namespace TalvoNix.LormeZa.Service
{
    internal class PayloadUtility
    {
        #region Methods
        internal static bool GetZipData(byte[] xml, out byte[] zipData, string jobCode)
        {
            using (var output = new MemoryStream())
            {
                // Disposing the GZipStream at the end of this block flushes the gzip trailer, so
                // ToArray must come after it or the data would be cut short.
                using (var gzipStream = new GZipStream(output, CompressionMode.Compress))
                using (var input = new MemoryStream(xml, false))
                {
                    input.CopyTo(gzipStream);
                }

                // ToArray still works even though disposing the GZipStream has also closed the
                // MemoryStream.
                zipData = output.ToArray();
            }

            // For job code "J1" and a tick count of 5, the name is "J1_5.xml.gz", and
            // WriteAllBytes replaces any existing file with that name.
            var zipFileName = $"{jobCode}_{DateTime.Now.Ticks}.xml.gz";
            var zipFilePath = Path.Combine(Path.GetTempPath(), zipFileName);
            File.WriteAllBytes(zipFilePath, zipData);
            LogManager.Log(Level.Information, $"{Tokens.Components.ProductNameCloudIntegration} - Zip File: {zipFileName} saved on disk: {zipFilePath}");

            return true;
        }

        internal static bool GetZipData(byte[] xml, out string filePath, string jobCode)
        {
            // This overload repeats the compression steps above but returns the saved file's path
            // instead of the bytes.
            byte[] zipData;
            using (var output = new MemoryStream())
            {
                using (var gzipStream = new GZipStream(output, CompressionMode.Compress))
                using (var input = new MemoryStream(xml, false))
                {
                    input.CopyTo(gzipStream);
                }

                zipData = output.ToArray();
            }

            var zipFileName = $"{jobCode}_{DateTime.Now.Ticks}.xml.gz";
            filePath = Path.Combine(Path.GetTempPath(), zipFileName);
            File.WriteAllBytes(filePath, zipData);
            LogManager.Log(Level.Information, $"{Tokens.Components.ProductNameCloudIntegration} - Zip File: {zipFileName} saved on disk: {filePath}");

            return true;
        }

        #endregion
    }
}
