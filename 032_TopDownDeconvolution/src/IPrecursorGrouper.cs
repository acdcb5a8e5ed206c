using System.Collections.Generic;
using TopDown.InstrumentData;

namespace TopDown.Deconvolution
{
    /// <summary>
    /// Groups the MSn scans of a scan range into targets by precursor m/z and retention time.
    /// </summary>
    public interface IPrecursorGrouper
    {
        ICollection<Target> GetPrecursorGroups(int startScan, int endScan, IInstrumentDataFileReader reader, DataFile dataFile, double mzTolerance, double retentionTimeToleranceInMin, TopDown.InstrumentData.DetectionType detectionTypeToIgnore = TopDown.InstrumentData.DetectionType.None, string fragmentationMethodIdOverride = null);
    }
}
