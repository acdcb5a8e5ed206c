/*
 * Gives a kernel bandwidth for a given m/z and charge.
 */
namespace TopDown.Cadmium.Kernel;

public interface IBandwidthCalculator
{
    double GetBandwidth(double mz, int charge);
}
