using System.Collections.Generic;

namespace TopDown.InstrumentData
{
    /// <summary>
    /// Scan information of a spectrum held in memory: the scan index and retention time are fixed
    /// at construction, everything else is set by the reader that builds it.
    /// </summary>
    public class ScanInfo : IScanInfo
    {
        public ScanInfo(int scanIndex, double retentionTime)
        {
            ScanIndex = scanIndex;
            RetentionTime = retentionTime;
        }

        public int ScanIndex { get; private set; }

        public double RetentionTime { get; private set; }

        public DetectionType DetectionType { get; set; }

        public int Level { get; set; }

        public ICollection<IScanPrecursor> Precursors { get; set; }

        public double Resolution { get; set; }

        public ScanMode ScanMode { get; set; }

        public double StartMz { get; set; }

        public double EndMz { get; set; }
    }
}
