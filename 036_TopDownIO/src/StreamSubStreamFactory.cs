using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace TopDown.IO;

/// <summary>
/// Sub-streams over one seekable stream. Each request copies its byte range into a memory stream,
/// so the sub-streams stay valid while the source moves on; requests are served one at a time.
/// </summary>
public class StreamSubStreamFactory : ISubStreamFactory
{
    private readonly Stream _stream;
    private readonly SemaphoreSlim _lock = new(1, 1);

    public StreamSubStreamFactory(Stream stream)
    {
        _stream = stream;
    }

    /// <summary>
    /// A range that runs past the end is cut at the end.
    /// </summary>
    public async Task<Stream> GetStream(long start, long length, CancellationToken cancellationToken = default)
    {
        await _lock.WaitAsync(cancellationToken);
        try
        {
            long available = Math.Max(0, Math.Min(length, _stream.Length - start));
            var buffer = new byte[available];
            _stream.Seek(start, SeekOrigin.Begin);
            await _stream.ReadExactlyAsync(buffer, cancellationToken);

            return new MemoryStream(buffer, false);
        }
        finally
        {
            _lock.Release();
        }
    }

    public Task<long?> GetTotalLength(CancellationToken cancellationToken = default)
    {
        return Task.FromResult<long?>(_stream.CanSeek ? _stream.Length : null);
    }

    /// <summary>
    /// Closes the source stream.
    /// </summary>
    public void Dispose()
    {
        _stream.Dispose();
        _lock.Dispose();
    }
}
