using System.IO;
using System.IO.Compression;

namespace TopDown.Tools
{
    /// <summary>
    /// zlib (RFC 1950) packing of binary arrays, the "zlib compression" of mzML.
    /// </summary>
    public static class CompressionUtility
    {
        public static byte[] CompressZlib(byte[] data)
        {
            using var output = new MemoryStream();
            using (var zlib = new ZLibStream(output, CompressionLevel.Optimal, leaveOpen: true))
            {
                zlib.Write(data, 0, data.Length);
            }

            return output.ToArray();
        }

        public static byte[] DecompressZlib(byte[] data)
        {
            using var input = new MemoryStream(data);
            using var zlib = new ZLibStream(input, CompressionMode.Decompress);
            using var output = new MemoryStream();
            zlib.CopyTo(output);

            return output.ToArray();
        }

        /// <summary>
        /// Unpacks and reads the bytes as an array of values (e.g. float or double).
        /// </summary>
        public static T[] DecompressZlib<T>(byte[] data) where T : unmanaged
        {
            return Utility.ConvertFromByteArray<T>(DecompressZlib(data));
        }
    }
}
