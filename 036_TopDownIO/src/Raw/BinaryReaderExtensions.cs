using System.IO;
using System.Runtime.CompilerServices;
using System.Text;

namespace TopDown.IO.Raw;

/// <summary>
/// Moves a binary reader over fields of a known layout. Strings are stored as an int32 count of
/// UTF-16 characters followed by the characters.
/// </summary>
public static class BinaryReaderExtensions
{
    /// <summary>
    /// Skips count values of type T, e.g. Skip&lt;uint&gt;(5) skips 20 bytes.
    /// </summary>
    public static void Skip<T>(this BinaryReader reader, int count = 1) where T : unmanaged
    {
        reader.SkipBytes(Unsafe.SizeOf<T>() * count);
    }

    public static void SkipBytes(this BinaryReader reader, long count)
    {
        reader.BaseStream.Seek(count, SeekOrigin.Current);
    }

    public static void SkipStrings(this BinaryReader reader, int count)
    {
        for (int i = 0; i < count; i++)
        {
            int length = reader.ReadInt32();
            reader.SkipBytes(2L * length);
        }
    }

    public static string ReadUnicodeString(this BinaryReader reader)
    {
        int length = reader.ReadInt32();
        return Encoding.Unicode.GetString(reader.ReadBytes(2 * length));
    }

    public static void SeekFromBegin(this BinaryReader reader, long position)
    {
        reader.BaseStream.Seek(position, SeekOrigin.Begin);
    }

    public static void SeekFromCurrent(this BinaryReader reader, long offset)
    {
        reader.BaseStream.Seek(offset, SeekOrigin.Current);
    }
}
