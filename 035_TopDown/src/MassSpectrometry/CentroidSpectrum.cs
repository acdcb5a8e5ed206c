/*
 * Declares a centroided spectrum that exposes its resolution values, plus a full view holding the
 * m/z, intensity, baseline, noise and resolution arrays together.
 */
using TopDownProteomics.MassSpectrometry;

namespace TopDown.MassSpectrometry
{
    public interface ICentroidSpectrum : IMzSpectrum, IMzIntensityData
    {
        double[] GetResolution();
        ICentroidSpectrumFullData GetFullCentroidData();
    }

    public interface ICentroidSpectrumFullData : IMzIntensityData
    {
        double[] Mz { get; }
        double[] Intensity { get; }
        double[] Baseline { get; }
        double[] Noise { get; }
        double[] Resolution { get; }
    }
}
