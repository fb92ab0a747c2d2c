// Part of the Aspose stand-in (see README.md), not Aspose code: the stream reading and writing
// that the stand-ins share.
using System.IO;

namespace Aspose
{
    internal static class Streams
    {
        /// <summary>The stream's bytes from its start, whatever its position.</summary>
        internal static byte[] ReadAll(Stream stream)
        {
            if (stream.CanSeek)
            {
                stream.Position = 0;
            }
            MemoryStream copy = new MemoryStream();
            stream.CopyTo(copy);
            return copy.ToArray();
        }

        /// <summary>Makes a stream be written from its start and cut there.</summary>
        internal static void Restart(Stream stream)
        {
            if (stream.CanSeek)
            {
                stream.SetLength(0);
                stream.Position = 0;
            }
        }

        /// <summary>Writes the bytes into the stream from its start, cuts it there and leaves it open at its start.</summary>
        internal static void Put(Stream stream, byte[] data)
        {
            Restart(stream);
            stream.Write(data, 0, data.Length);
            stream.Flush();
            if (stream.CanSeek)
            {
                stream.Position = 0;
            }
        }
    }
}
