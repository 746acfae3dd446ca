/*
 * Adds a helper that copies a whole seekable stream into a byte array.
 */
using System.IO;

namespace IxriLia.App.Data.Helpers
{
    public static class Extensions
    {
        public static byte[] ReadFully(this Stream input)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // Rewinds first so bytes already read are included; a stream that cannot seek
                // throws here, and the input is left at its end.
                input.Position = 0;
                input.CopyTo(ms);
                return ms.ToArray();
            }
        }
    }
}
