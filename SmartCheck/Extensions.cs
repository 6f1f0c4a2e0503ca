/*
 * Extension helpers that turn a resource name into a stream image source and read a stream, from
 * its current position to the end, into a byte array.
 */
using System.IO;
using SmartCheck.Helpers;

namespace SmartCheck
{
    public static class ResourceExtensions
    {
        public static CustomStreamImageSource GetStreamForResource(this string source) => ImageResourceExtension.GetStreamForResource(source);

        public static byte[] ToByteArray(this Stream stream)
        {
            using var memory = new MemoryStream();
            stream.CopyTo(memory);
            return memory.ToArray();
        }
    }
}
