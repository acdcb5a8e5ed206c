/*
 * A disposable source of byte payloads, optionally filtered by a name predicate, that also reports
 * scan ranges, file count and acquisition date.
 */
namespace TopDown.Cadmium.Transients;

public interface IStoriBytesProvider : IDisposable
{
    void ConfirmValidData();
    int GetFileCount();
    IEnumerable<IStoriBytesInfo> GetStoriBytes(Func<string, bool>? shouldInclude = null);
    ICollection<IScanInfoRange> GetScanInfoRanges();
    DateTime? DateAcquired { get; }

}
