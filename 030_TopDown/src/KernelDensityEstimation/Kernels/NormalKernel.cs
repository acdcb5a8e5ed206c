/*
 * Wraps a MathNet normal distribution as a kernel, giving its density scaled by an intensity, plus
 * the bounds at a chosen number of standard deviations from the centre.
 */
using MathNet.Numerics.Distributions;

namespace TopDown.KernelDensityEstimation.Kernels
{
  public class NormalKernel : IKernel
  {
    private readonly Normal _dist;
    private readonly double _center;
    private readonly double _stdDev;

    public NormalKernel(double center, double sigma)
    {
      _dist = new Normal(center, sigma);

      _center = _dist.Mean;
      _stdDev = _dist.StdDev;
    }

    public double Center => _center;

    public double Density(double x, double intensity = 1)
    {
      return _dist.Density(x) * intensity;
    }

    public double GetCutoff(double sigma)
    {
      // By symmetry this is also the density at the lower bound; at 4 sigma it is about 0.03% of
      // the peak.
      return _dist.Density(GetUpperBound(sigma));
    }

    public double GetUpperBound(double sigma)
    {
      return (_center + _stdDev * sigma);
    }

    public double GetLowerBound(double sigma)
    {
      return (_center - _stdDev * sigma);
    }
  }
}
