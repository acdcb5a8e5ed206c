using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace TopDown.IO;

/// <summary>
/// Gives streams over parts of one source (a file, a blob), so readers can fetch only the byte
/// ranges they need.
/// </summary>
public interface ISubStreamFactory : IDisposable
{
    /// <summary>
    /// A stream over length bytes from start.
    /// </summary>
    Task<Stream> GetStream(long start, long length, CancellationToken cancellationToken = default);

    /// <summary>
    /// The length of the whole source, null when it is not known.
    /// </summary>
    Task<long?> GetTotalLength(CancellationToken cancellationToken = default);
}
