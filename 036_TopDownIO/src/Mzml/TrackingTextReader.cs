/*
 * Wraps a StreamReader and keeps a running character count in Position. Each Read adds one, each
 * ReadAsync adds the requested count, and Peek leaves the count unchanged.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace TopDown.IO.Mzml;

public class TrackingTextReader : TextReader
{
    private readonly StreamReader _baseReader;
    private long _position;

    public TrackingTextReader(StreamReader baseReader)
    {
        _baseReader = baseReader;
    }

    public override int Read()
    {
        _position++;
        return _baseReader.Read();
    }

    /// <summary>
    /// Reads one character into the start of the buffer.
    /// </summary>
    public async Task<int> ReadAsync(char[]? buffer)
    {
        return await ReadAsync(buffer, 0, 1);
    }

    public override async Task<int> ReadAsync(char[]? buffer, int index, int count)
    {
        _position += count;
        return await _baseReader.ReadAsync(buffer, index, count);
    }

    public override int Peek()
    {
        return _baseReader.Peek();
    }

    public long Position => _position;
}
