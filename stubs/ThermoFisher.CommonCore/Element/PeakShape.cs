// Stand-in for the instrument vendor's data SDK (element and isotope-simulation types), written from
// the callers in ThermoFisher.CommonCore.Element; not the vendor's code.
namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>
    /// Shape of a simulated peak. GaussianShape is the name the profile builder uses for Gaussian.
    /// </summary>
    public enum PeakShape
    {
        Gaussian = 0,
        GaussianShape = 0,
        Trapezoidal = 1
    }
}
