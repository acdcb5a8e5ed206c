/*
 * Creates kernels at an m/z, optionally for a charge, or directly in m/z.
 */
namespace TopDown.Cadmium.Kernel;

public interface IKernelFactory
{
    IKernel CreateKernel(double mz, int charge = 1);
    IKernel CreateKernelMz(double mz);
}
