namespace TopDown.Deconvolution
{
    /// <summary>
    /// Settings of InstrumentDataReduction: how many precursors and fragments a target needs, and
    /// which inferred masses are kept.
    /// </summary>
    public class DataReductionParameters
    {
        public int MinimumPrecursorCount { get; set; }

        public int MinimumFragmentCount { get; set; }

        public int MinimumPrecursorChargeState { get; set; }

        /// <summary>
        /// Precursors below this fraction of the most intense one are removed.
        /// </summary>
        public double MinimumMultiplexing { get; set; }

        public int MaxNumberPrecursorCuttoff { get; set; }

        public int AbsoluteMinimumFragmentIntensity { get; set; }

        public bool RemoveLowMZInterferences { get; set; }

        public Tolerance LowInterferenceTolerance { get; set; }

        /// <summary>
        /// The most intense fragments kept per window below 2000 Da, and the window width.
        /// </summary>
        public int TopNSmall { get; set; }

        public int WindowSizeSmall { get; set; }

        /// <summary>
        /// The most intense fragments kept per window above 2000 Da, and the window width.
        /// </summary>
        public int TopNLarge { get; set; }

        public int WindowSizeLarge { get; set; }
    }
}
