/*
 * Provides helpers to name the calling method and to round-trip objects through
 * DataContractSerializer, as byte arrays or as streams; SerializeToStream wraps the byte-array
 * result.
 */
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace ElraLia.Core
{
   public static class Utils
   {
      /// <summary>
      /// NoInlining keeps this method as its own stack frame, so frame 1 is the caller; frame 0 is
      /// this method.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      public static string GetCurrentMethodName()
      {
         StackTrace stackTrace = new StackTrace();
         return stackTrace.GetFrame(1).GetMethod().Name;
      }

      /// <summary>
      /// This method takes in any object and returns a byte array.
      /// </summary>
      public static byte[]? SerializeToByteArray<T>(T obj)
      {
         if (obj == null)
         {
            return null;
         }
         using (MemoryStream ms = new MemoryStream())
         {
            // The serializer is built for T, not for obj's runtime type, so a derived instance
            // needs T's known types to cover it.
            DataContractSerializer serializer = new DataContractSerializer(typeof(T));
            serializer.WriteObject( ms, obj );
            return ms.ToArray();
         }
      }

      /// <summary>
      /// Converts a byte array into an object
      /// </summary>
      /// <example>
      ///    UserSettings userSettings; // object decalred 
      ///    userSettings = Utils.DeserializeFromByteArray&lt;UserSettings&gt;(byteArray);
      /// </example>
      public static T? DeserializeFromByteArray<T>(byte[]? data)
      {
         if (data == null)
         {
            return default;
         }

         using (MemoryStream ms = new MemoryStream(data))
         {
            DataContractSerializer serializer = new DataContractSerializer(typeof(T));
            return( T )serializer.ReadObject(ms);
         }
      }

      /// <summary>
      /// Useful when session is persisted on client side
      /// </summary>
      public static Stream SerializeToStream<T>(T obj)
      {
         return new MemoryStream( SerializeToByteArray( obj ) );
      }

      public static T? DeserializeFromStream<T>( Stream? src )
      {
         if (src == null)
         {
            return default;
         }

         // Reading always starts at position 0, wherever the caller left the stream, and the
         // finally puts the original position back; both need a seekable stream.
         long position = src.Position;
         try
         {
            src.Position = 0;
            DataContractSerializer serializer = new DataContractSerializer(typeof(T));
            return (T)serializer.ReadObject(src);
         }
         finally
         {
            src.Position = position;
         }
      }
   }
}
