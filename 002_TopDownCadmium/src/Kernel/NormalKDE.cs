/*
 * Wraps a normal distribution used as a kernel, centered on a neutral mass derived from m/z and
 * charge or directly on m/z. Its standard deviation is a fixed or calculator-supplied bandwidth.
 * Density scales the distribution's density by an intensity. GetCutoff returns the density a given
 * number of standard deviations above the mean, which binners use as a stop threshold. The static
 * Density computes the same Gaussian from a precomputed inverse standard deviation.
 */
using System.Runtime.CompilerServices;
using MathNet.Numerics.Distributions;
namespace TopDown.Cadmium.Kernel;

public class NormalKDE: IKernel
{
    // Used to avoid calculating GaussianNormalizationFactor for every isotope.
    public const double Sqrt2Pi = 2.50662827463100050240;
    
    private Normal _dist;
    private double _mean;
    private double _stdDev;

    public NormalKDE(double mz, int charge, IBandwidthCalculator bandwidthCalculator)
    {
        var mass = mzToMass(mz, charge);
        // The calculator receives m/z and charge, while the center is the neutral mass.
        var bandwidth = bandwidthCalculator.GetBandwidth(mz, charge);
        _dist = new Normal(mass, bandwidth);
        _mean = _dist.Mean;
        _stdDev = _dist.StdDev;
    }

    public NormalKDE(double mz, int charge, double bandwidth)
    {
        _dist = new Normal(mzToMass(mz, charge), bandwidth);
        _mean = _dist.Mean;
        _stdDev = _dist.StdDev;
    }

    public NormalKDE(double mz, IBandwidthCalculator resolutionCalculator)
    {
        // The center stays m/z with no proton correction, and the bandwidth is requested as for
        // charge 1.
        _dist = new Normal(
            mz,
            resolutionCalculator.GetBandwidth(mz, 1));
        _mean = _dist.Mean;
        _stdDev = _dist.StdDev;
    }

    public NormalKDE(
        double mz,
        double bandwidth)
    {
        _dist = new Normal(
            mz,
            bandwidth);
        _mean = _dist.Mean;
        _stdDev = _dist.StdDev;
    }

    public double Density(double mass, double intensity = 1)
    {
        return _dist.Density(mass) * intensity;
    }

    private double mzToMass(double mz, int charge)
    {
        return (mz * charge) - (1.00726 * charge);
    }

    public double GetCutoff(double sigma)
    {
        // The normal curve is symmetric, so this equals the density at the lower bound too.
        return _dist.Density(GetUpperBound(sigma));
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double Density(double x, double _mean, double _oneOverStdDev) {
       // E.g. x one standard deviation above the mean gives exp(-0.5) / (stdDev × √(2π)).
       var invStd = (x - _mean) * _oneOverStdDev;
        return Math.Exp(-0.5 * invStd * invStd) * _oneOverStdDev / Sqrt2Pi;
    }

    public double GetUpperBound(double sigma)
    {
        return _mean + (_stdDev * sigma); 
    }

    public double GetLowerBound(double sigma)
    {
        return _mean - (_stdDev * sigma); 
    }
}
