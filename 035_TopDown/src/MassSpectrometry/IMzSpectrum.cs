/*
 * Declares m/z and intensity data bounded by a low and a high scan range, together with its
 * sampled noise.
 */
using TopDownProteomics.MassSpectrometry;

namespace TopDown.MassSpectrometry
{
    public interface IMzSpectrum : IMzIntensityData
    {
        double ScanRangeLow { get; }
        double ScanRangeHigh { get; }
        ISampledNoise SampledNoise { get; }
    }
}
