using System;
using System.Runtime.InteropServices;

namespace TopDown.Tools
{
    /// <summary>
    /// Array helpers of the binary spectrum and chromatogram arrays: raw bytes to numbers and back
    /// (machine byte order, as the arrays are stored) and element-wise conversion.
    /// </summary>
    public static partial class Utility
    {
        public static byte[] ConvertToByteArray<T>(T[] values) where T : struct
        {
            return MemoryMarshal.AsBytes(values.AsSpan()).ToArray();
        }

        /// <summary>
        /// Trailing bytes that do not fill a whole value are ignored.
        /// </summary>
        public static T[] ConvertFromByteArray<T>(byte[] bytes) where T : struct
        {
            int size = Marshal.SizeOf<T>();
            var values = new T[bytes.Length / size];
            bytes.AsSpan(0, values.Length * size).CopyTo(MemoryMarshal.AsBytes(values.AsSpan()));
            return values;
        }

        public static TOut[] ConvertAll<TIn, TOut>(TIn[] values, Func<TIn, TOut> converter)
        {
            return Array.ConvertAll(values, new Converter<TIn, TOut>(converter));
        }
    }
}
