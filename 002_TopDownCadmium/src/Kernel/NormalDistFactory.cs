/*
 * Builds NormalKDE kernels with either a fixed bandwidth or a per-ion bandwidth from a calculator,
 * depending on which constructor was used. CreateKernel centers each kernel on the neutral mass
 * derived from m/z and charge, while CreateKernelMz centers it on m/z itself.
 */
namespace TopDown.Cadmium.Kernel;

public class NormalDistFactory : IKernelFactory
{
    private double _bandwidth;
    private IBandwidthCalculator _bandwidthCalculator;

    public NormalDistFactory(IBandwidthCalculator resolutionCalculator)
    {
        _bandwidthCalculator = resolutionCalculator;
    }

    public NormalDistFactory(double bandwidth)
    {
        _bandwidth = bandwidth;
    }

    public IKernel CreateKernel(double mz, int charge = 1)
    {
        if(_bandwidthCalculator != null)
            return new NormalKDE(mz, charge, _bandwidthCalculator);

        return new NormalKDE(mz, charge, _bandwidth);
    }

    public IKernel CreateKernelMz(double mz)
    {
        if(_bandwidthCalculator == null)
            return new NormalKDE(mz, _bandwidth);

        return new NormalKDE(mz, _bandwidthCalculator);
    }
}
