namespace TopDown.Thermo.Discoverer
{
    /// <summary>
    /// Inferior class for debugging purpose. (shows runtime comsumption for a target as it runs through search node)
    /// </summary>
    public class SearchRunTime
    {
        /// <summary>
        /// Captures timing for one spectrum as it passes through the search node; all values are
        /// fixed at construction and read-only afterwards.
        /// </summary>
        public SearchRunTime(int spectrumId, double runTimeMilliseconds, double precursorMass, int peakCentroidsCount)
        {
            RunTimeMilliseconds = runTimeMilliseconds;
            SpectrumId = spectrumId;
            PrecursorMass = precursorMass;
            PeakCentroidsCount = peakCentroidsCount;
        }

        public int SpectrumId { get; private set; }
        public double RunTimeMilliseconds { get; private set; }
        public double PrecursorMass { get; private set; }

        public int PeakCentroidsCount { get; private set; }
    }
}
