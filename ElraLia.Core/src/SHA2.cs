using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ElraLia.Core
{
   //=================================================================================================================
   /// <summary>
   /// SHA2 SECURE HASH ALGORTHIM
   /// </summary>
   //=================================================================================================================
   public static class SHA2
   {
      //--------------------------------------------------------------------------------------------------------------
      /// <summary>
      /// Creates an SHA256 hash for the specified <paramref name="src"/>
      /// </summary>
      /// <param name="src">The string to hash</param>
      /// <returns>NULL on error; otherwise, string containing the hash</returns>
      public static string CreateHash(string src)
      {
         // UTF-8 bytes of the string are hashed.
         using (MemoryStream memstream = new MemoryStream(Encoding.UTF8.GetBytes(src)))
         {
            // The memory stream can seek, so its position is reset afterwards.
            return CreateHash(memstream);
         }
      }

      //--------------------------------------------------------------------------------------------------------------
      /// <summary>
      /// Creates a hash for the file at the specified path
      /// </summary>
      /// <param name="finfo">The file information</param>
      /// <returns>NULL on error; otherwise, string containing the hash</returns>
      public static string CreateHash(FileInfo finfo)
      {
         // A missing file throws from OpenRead.
         using (FileStream stream = finfo.OpenRead())
         {
            // Buffer sized to the file, from 1 byte up to a cap of 256 MiB.
            using (BufferedStream bufstream
               = new BufferedStream(stream, finfo.Length < 268435456L ? (int)Math.Max(1L, finfo.Length) : 268435456))
            {
               // Result is 64 uppercase hex characters.
               return CreateHash(bufstream);
            }
         }
      }

      //--------------------------------------------------------------------------------------------------------------
      /// <summary>
      /// Creates a hash for the specified string or byte stream.
      /// </summary>
      /// <param name="stream">The stream containing a string to hash.</param>
      /// <returns>NULL on error; otherwise, the hash as a string.</returns>
      public static string CreateHash(Stream stream)
      {
         // Saved so a seekable stream is put back after hashing.
         long position = stream.Position;
         try
         {
            // Hashing starts from the stream's current position.
            using (SHA256Managed hasher = new SHA256Managed())
            {
               byte[] hash = hasher.ComputeHash(stream);
               // 32 bytes give 64 hex characters.
               StringBuilder sb = new StringBuilder(2 * hash.Length);
               foreach (byte b in hash)
               {
                  sb.AppendFormat("{0:X2}", b);
               }
               return sb.ToString();
            }
         }
         finally
         {
            // Non-seekable streams stay at their end.
            if (stream.CanSeek)
            {
               stream.Position = position;
            }
         }
      }

      //--------------------------------------------------------------------------------------------------------------
      /// <summary>
      /// Verifies that the SHA256 hash for the file at the path specified 
      /// matches the hash from the retrieved SHA256 file ("signature" file). 
      /// </summary>
      /// <param name="hash">The hash value to validate</param> 
      /// <returns>True if they're the same; otherwise, false.</returns>
      public static bool VerifyHash(FileInfo finfo, string hash)
      {
         // Compares without regard to case.
         return 0 == string.Compare(CreateHash(finfo), hash, StringComparison.InvariantCultureIgnoreCase);
      }
   }
}
