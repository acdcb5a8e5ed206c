/*
 * Describes one peak by its m/z, intensity, baseline, noise, resolution, score and count of merged
 * points.
 */
namespace TopDown.Deconvolution
{
    public interface IPeak
    {
        double Mz { get; }
        double Intensity { get; }
        double Baseline { get; }
        double Noise { get; }
        int NumPointsMerged { get; }
        double Resolution { get; }
        double Score { get; }
    }
}
