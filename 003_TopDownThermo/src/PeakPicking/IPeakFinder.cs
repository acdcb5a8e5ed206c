using System.Collections.Generic;

namespace TopDown.SpectralProcessing.PeakPicking
{
    /// <summary>
    /// Finds the peaks of a chromatogram.
    /// </summary>
    public interface IPeakFinder
    {
        /// <summary>
        /// Picks the peaks of the given trace, each with its own slice of the trace.
        /// </summary>
        IList<IInferredChromatogamPeak> GetPeaks(ITimeScanIntensityData chromatogram);
    }
}
