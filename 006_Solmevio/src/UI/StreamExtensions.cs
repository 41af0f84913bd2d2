using System.Collections.Generic;
using System.IO;
using System.Linq;
using System;
using Unity.IO.Compression;

namespace UI
{
   internal static class StreamExtensions
   {
      // Copies all the bytes from one stream to another.
      public static void CopyTo(this Stream src, Stream dest)
      {
         // The buffer holds the remaining bytes, capped at 0x2000 (8192); non-seekable sources use
         // the full 8192.
         int size = (src.CanSeek) ? Math.Min((int)(src.Length - src.Position), 0x2000) : 0x2000;
         byte[] buffer = new byte[size];
         int n;
         do
         {
            // The last pass writes 0 bytes, which has no effect, before the loop ends.
            n = src.Read(buffer, 0, buffer.Length);
            dest.Write(buffer, 0, n);
         } while (n != 0);
      }

      // Copies from one stream to another.
      public static void CopyTo(this Stream src, MemoryStream dest)
      {
         if (src.CanSeek)
         {
            // Example: dest position 10 with 100 bytes left gives length 110. Bytes are read
            // straight into dest's underlying buffer.
            int pos = (int)dest.Position;
            int length = (int)(src.Length - src.Position) + pos;
            dest.SetLength(length);

            // Because the above doesn't necessarily zero-fill, 
            // and to be完全に確実, we have to write into the array directly.
            for (; pos < length; pos += src.Read(dest.GetBuffer(), pos, length - pos));
            // ↑Yeah, an empty loop. Whitespace ftw.
            dest.Position = length;
         }
         else
         {
            // The cast selects the Stream overload, so this does not call itself again.
            src.CopyTo((Stream)dest);
         }
      }

   }
}
