/*
 * Holds one scan's record: the data file it belongs to, its index and retention time, and the
 * level, detection type and precursor fragmentation settings that DataFile.CreateFromFileReader
 * copies from the reader; it serves as the summary spectra keep.
 */
namespace TopDown.InstrumentData
{
    /// <summary>
    /// One scan of a data file: index, retention time, level and how it was fragmented
    /// </summary>
    public class ScanHeader : IScanHeaderSummary
    {
        public ScanHeader()
        {
        }

        /// <summary>
        /// DataFile.CreateAndAddScanHeader calls this and then adds the header to the file's list;
        /// calling it directly does not add it.
        /// </summary>
        public ScanHeader(DataFile dataFile, int scanIndex, double retentionTime)
        {
            DataFile = dataFile;
            ScanIndex = scanIndex;
            RetentionTime = retentionTime;
        }

        public virtual int Id { get; set; }

        public virtual DataFile DataFile { get; set; }

        public virtual int ScanIndex { get; set; }

        public virtual double RetentionTime { get; set; }

        public virtual DetectionType DetectionType { get; set; }

        public virtual int Level { get; set; }

        /// <summary>
        /// Stays 0, with the method id null, for a scan the reader gives without a precursor.
        /// </summary>
        public virtual double FragmentationMz { get; set; }

        public virtual double? FragmentationMzLowerOffset { get; set; }

        public virtual double? FragmentationMzUpperOffset { get; set; }

        public virtual string FragmentationMethodId { get; set; }

        public virtual double FragmentationEnergy { get; set; }

        public virtual double? FragmentationReactionTime { get; set; }
    }
}
