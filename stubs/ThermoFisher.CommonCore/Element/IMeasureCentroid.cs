// Stand-in for the instrument vendor's data SDK (element and isotope-simulation types), written from
// the callers in ThermoFisher.CommonCore.Element; not the vendor's code.
using ThermoFisher.CommonCore.Data.Business;

namespace ThermoFisher.CommonCore.Data.Interfaces
{
    /// <summary>
    /// Measures the centroid (mass and intensity) of the profile peak whose apex sample is
    /// indexApex.
    /// </summary>
    public interface IMeasureCentroid
    {
        SimplePacket MeasureCentroid(int indexApex, double[] masses, double[] intensities);
    }
}
