/*
 * Pairs a spectrum summary with an averaged centroid spectrum. The summary can be replaced later,
 * while the averaged spectrum is fixed at construction.
 */
using TopDown.InstrumentData;

namespace TopDown.Deconvolution
{
    public class AveragedScanDataPair
    {
        public AveragedScanDataPair(ISpectrumSummary spectrum, IMzSpectrum averagedCentroidData)
        {
            AveragedData = averagedCentroidData;
            Spectrum = spectrum;
        }
        public ISpectrumSummary Spectrum { get; set; }
        public IMzSpectrum AveragedData { get; private set; }
    }
}
