using TopDown.InstrumentData;

namespace TopDown.Deconvolution
{
    /// <summary>
    /// What a crawler reads, how it groups and averages scans and which analyses infer the masses.
    /// A scan bound of 0 means the file's own first or last scan.
    /// </summary>
    public class CrawlerParameters
    {
        public IInstrumentDataFileReader FileReader { get; set; }

        public int StartScan { get; set; }

        public int EndScan { get; set; }

        public IAverager Averager { get; set; }

        /// <summary>
        /// A null grouper means PrecursorGrouperOriginal.
        /// </summary>
        public IPrecursorGrouper PrecursorGrouper { get; set; }

        /// <summary>
        /// Precursor m/z tolerance (Th) for scans to share a target.
        /// </summary>
        public double PrecursorGroupTolerance { get; set; }

        public double RetentionTimeToleranceInMin { get; set; }

        public double NozzleSkimmerTimeWindowInMin { get; set; }

        public double NozzleSkimmerWindowOverlapRatio { get; set; }

        /// <summary>
        /// When set, used as every fragment spectrum's fragmentation method.
        /// </summary>
        public string FragmentationMethodIdOverride { get; set; }

        /// <summary>
        /// One target per precursor mass instead of one per precursor m/z.
        /// </summary>
        public bool ShouldPartitionPrecursors { get; set; }

        public bool AverageBeforeCentroid { get; set; }

        /// <summary>
        /// The precursor scans are low resolution.
        /// </summary>
        public bool IsLoPrecursor { get; set; }

        public IAnalysisToInferMass PrecursorLoResAim { get; set; }

        public IAnalysisToInferMass PrecursorHiResAim { get; set; }

        public IAnalysisToInferMass FragmentHiResAim { get; set; }
    }
}
