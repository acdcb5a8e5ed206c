/*
 * A density kernel with a density lookup and sigma-based cutoff, upper bound and lower bound.
 */
using TopDown.MassSpectrometry;

namespace TopDown.Cadmium.Kernel;

public interface IKernel
{
    double Density(double mz, double intensity = 1);
    double GetCutoff(double sigma);
    double GetUpperBound(double sigma);
    double GetLowerBound(double sigma);
}
