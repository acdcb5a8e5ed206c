// Stand-in for the instrument vendor's data SDK (PeakDetect): smoothing kinds, written from its callers.
namespace ThermoFisher.CommonCore.PeakDetect
{
    public enum SmoothMethod
    {
        MovingMean,
        Gaussian
    }
}
