/*
 * Accumulates kernels at given centers, then exposes the binned masses and intensities.
 */
namespace TopDown.Cadmium.Kernel;

public interface IBinner
{
    void BinSampleDist(IKernel dist, double center, double intensity = 1);
    double[] GetMasses();
    double[] GetIntensities();
}
