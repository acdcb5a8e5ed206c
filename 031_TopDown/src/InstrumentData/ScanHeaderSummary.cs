namespace TopDown.InstrumentData
{
    /// <summary>
    /// A scan header as the repository reads it back with its spectrum: the scan's place in its
    /// data file and how it was fragmented.
    /// </summary>
    public class ScanHeaderSummary : IScanHeaderSummary
    {
        public int Id { get; set; }

        public int DataFileId { get; set; }

        public int ScanIndex { get; set; }

        public double RetentionTime { get; set; }

        public DetectionType DetectionType { get; set; }

        public int Level { get; set; }

        public double FragmentationMz { get; set; }

        public double? FragmentationMzLowerOffset { get; set; }

        public double? FragmentationMzUpperOffset { get; set; }

        public string FragmentationMethodId { get; set; }

        public double FragmentationEnergy { get; set; }

        public double? FragmentationReactionTime { get; set; }
    }
}
