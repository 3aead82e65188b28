using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ElraLia.Core
{
   //=================================================================================================================
   /// <summary>
   /// SHA1 SECURE HASH ALGORTHIM
   /// </summary>
   //=================================================================================================================
   public static class SHA1
   {
      //--------------------------------------------------------------------------------------------------------------
      /// <summary>
      /// Creates an SHA1 hash for the specified <paramref name="src"/>
      /// </summary>
      /// <param name="src">The string to hash</param>
      /// <returns>NULL on error; otherwise, string containing the hash</returns>
      public static string CreateHash(string src)
      {
         // The string is hashed as UTF-8, so the same text in another encoding gives a different
         // hash.
         using (MemoryStream memstream = new MemoryStream(Encoding.UTF8.GetBytes(src)))
         {
            // A MemoryStream can seek, so its position is restored after hashing.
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
         // OpenRead throws for a missing file; nothing here catches it.
         using (FileStream stream = finfo.OpenRead())
         {
            // The buffer size follows the file size, at least 1 byte and at most 256 MiB
            // (268435456); a 10 KB file gets a 10 KB buffer.
            using (BufferedStream bufstream 
               = new BufferedStream(stream, finfo.Length < 268435456L ? (int)Math.Max(1L, finfo.Length) : 268435456))
            {
               // The result is a 40-character uppercase hex string.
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
         // Saved before hashing so a seekable stream can be put back where the caller left it.
         long position = stream.Position;
         // The finally runs even when hashing throws.
         try
         {
            // ComputeHash reads from the current position to the end, not from the start.
            using (SHA1Managed hasher = new SHA1Managed())
            {
               byte[] hash = hasher.ComputeHash(stream);
               // Each byte becomes two uppercase hex digits, so 20 SHA-1 bytes give 40 characters.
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
            // Non-seekable streams are left at their end.
            if (stream.CanSeek)
            {
               stream.Position = position;
            }
         }
      }

      //--------------------------------------------------------------------------------------------------------------
      /// <summary>
      /// Verifies that the SHA1 hash for the file at the path specified 
      /// matches the hash from the retrieved SHA1 file ("signature" file). 
      /// </summary>
      /// <param name="hash">The hash value to validate</param> 
      /// <returns>True if they're the same; otherwise, false.</returns>
      public static bool VerifyHash(FileInfo finfo, string hash)
      {
         // Case is ignored, so an uppercase or lowercase expected hash both match.
         return 0 == string.Compare(CreateHash(finfo), hash, StringComparison.InvariantCultureIgnoreCase);
      }

      //--------------------------------------------------------------------------------------------------------------
      /// <summary>
      /// Verifies that the SHA1 hash for the specified data 
      /// matches the hash from the retrieved SHA1 file ("signature" file). 
      /// </summary>
      /// <param name="data">The data to check the hash against</param>
      /// <param name="hash">The hash value to validate</param> 
      /// <returns>True if they're the same; otherwise, false.</returns>
      public static bool VerifyHash(string data, string hash)
      {
         // Hashes the UTF-8 bytes of data, the same as CreateHash(string).
         using (MemoryStream memstream = new MemoryStream(Encoding.UTF8.GetBytes(data)))
         {
            // The comparison ignores case.
            return 0 == string.Compare(CreateHash(memstream), hash, StringComparison.InvariantCultureIgnoreCase);
         }
      }
   }
}
