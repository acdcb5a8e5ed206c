namespace TopDown.Cadmium.Kernel;

/// <summary>
/// A kernel density estimate of slopes, sampled every sampleRate from three sigma below the lowest
/// slope to three sigma above the highest.
/// </summary>
public class KdeSlopeCreator
{
    private const double CutOffSigma = 3;
    private readonly double _sampleRate;
    private readonly IKernelFactory _kernelFactory;

    public KdeSlopeCreator(double sampleRate, IKernelFactory kernelFactory)
    {
        _sampleRate = sampleRate;
        _kernelFactory = kernelFactory;
    }

    public (double[], double[]) Create(IEnumerable<double> slopes)
    {
        var kernels = slopes.Select(s => _kernelFactory.CreateKernelMz(s)).ToArray();
        double min = kernels.Min(k => k.GetLowerBound(CutOffSigma));
        double max = kernels.Max(k => k.GetUpperBound(CutOffSigma));

        int count = (int)((max - min) / _sampleRate) + 1;
        var x = new double[count];
        var y = new double[count];
        for (int i = 0; i < count; i++)
        {
            x[i] = min + i * _sampleRate;
            foreach (var kernel in kernels)
            {
                y[i] += kernel.Density(x[i]);
            }
        }

        return (x, y);
    }
}
