/*
 * Exposes the m/z, intensity, baseline, noise and resolution arrays of centroid data as
 * properties.
 */
namespace TopDown.Deconvolution
{
    public interface ICentroidSpectrumFullData : IMzIntensityData
    {
        double[] Mz { get; }
        double[] Intensity { get; }
        double[] Baseline { get; }
        double[] Noise { get; }
        double[] Resolution { get; }
    }
}
