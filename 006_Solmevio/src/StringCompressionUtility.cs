/*
 * Converts strings to and from Base64-encoded gzip text. IsCompressed recognises the result by its
 * prefix, and UnCompress reverses Compress by decoding the Base64, inflating the data and reading
 * it as UTF-8.
 */
using System;
using System.Text;
using System.IO;
using Unity.IO.Compression;

public static class StringCompressionUtility
{
   public static bool IsCompressed(string sString)
   {
      // Base64 of gzip data starts with "H4sI", because of the gzip header bytes (1F 8B 08).
      return sString != null && sString.StartsWith("H4sI", StringComparison.Ordinal);
   } 

   public static string Compress(string sString)
   {
      byte[] compressedBytes = CompressToArray(sString);
      return System.Convert.ToBase64String(compressedBytes);
   }

   static byte[] CompressToArray(string sText)
   {
      using (var ms = new MemoryStream())
      {
         using (var gzip = new GZipStream(ms, CompressionMode.Compress))
         {
            // The writer and gzip stream must be disposed before ToArray so the compressed data
            // and gzip trailer are flushed into the memory stream.
            using (var writer = new StreamWriter(gzip))
            {
               writer.Write(sText);
            }
         }
         return ms.ToArray();
      }
   }

   public static string UnCompress(string sString)
   {
      // Throws if the input is not valid Base64.
      byte[] b = System.Convert.FromBase64String(sString);
      using (var mem = new MemoryStream(b))
      {
         using (var gzip = new GZipStream(mem, CompressionMode.Decompress))
         {
            using (var reader = new StreamReader(gzip, Encoding.UTF8))
            {
               string result = reader.ReadToEnd();
               return result;
            }
         }
      }
   }

}
