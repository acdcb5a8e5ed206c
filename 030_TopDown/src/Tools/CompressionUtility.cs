using System.IO;
using System.IO.Compression;

namespace TopDown.Tools
{
    /// <summary>
    /// Zlib (RFC 1950) packing of binary data arrays, as mzML stores "zlib compression".
    /// </summary>
    public static class CompressionUtility
    {
        public static byte[] CompressZlib(byte[] data)
        {
            using (var output = new MemoryStream())
            {
                using (var zlib = new ZLibStream(output, CompressionLevel.Optimal, true))
                {
                    zlib.Write(data, 0, data.Length);
                }

                return output.ToArray();
            }
        }

        /// <summary>
        /// Inflates the data and reads the bytes as values of T.
        /// </summary>
        public static T[] DecompressZlib<T>(byte[] data) where T : struct
        {
            using (var input = new MemoryStream(data))
            using (var zlib = new ZLibStream(input, CompressionMode.Decompress))
            using (var output = new MemoryStream())
            {
                zlib.CopyTo(output);
                return Utility.ConvertFromByteArray<T>(output.ToArray());
            }
        }
    }
}
