/*
 * Holds a spectrum's id, level and detection type together with its scan header's fields (the same
 * ones ScanHeaderSummary has) in one flat object.
 */
using TopDown.InstrumentData;

namespace TopDown.Database
{
    using DetectionType = TopDown.InstrumentData.DetectionType;

    public class SpectrumScanHeaderBean
    {
        public int SpectrumId { get; set; }

        public int Level { get; set; }

        public DetectionType DetectionType { get; set; }

        public int ScanHeaderId { get; set; }
        public int DataFileId { get; set; }

        public int ScanIndex { get; set; }

        public double RetentionTime { get; set; }

        public double FragmentationMz { get; set; }

        public double? FragmentationMzLowerOffset { get; set; }

        public double? FragmentationMzUpperOffset { get; set; }

        /// <summary>
        /// The fragmentation method is held by its string id, not as an object.
        /// </summary>
        public string FragmentationMethodId { get; set; }

        public double FragmentationEnergy { get; set; }
        public double? FragmentationReactionTime { get; set; }
    }
}
