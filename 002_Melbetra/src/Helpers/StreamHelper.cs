/*
 * Copies a stream from its current position to the end into a byte array. It reads 16 KiB at a
 * time until Read returns 0, and the input stream is left open.
 */
using System.IO;

namespace Melbetra.Helpers
{
    public static class StreamHelper
    {
        public static byte[] ReadFully(Stream input)
        {
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }
    }
}
