// Stand-in for the instrument vendor's data SDK (element and isotope-simulation types), written from
// the callers in ThermoFisher.CommonCore.Element; not the vendor's code.
namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>
    /// How a profile is turned into centroids.
    /// </summary>
    public enum CentroidAlgorithm
    {
        Quadratic,
        TSQ,
        MAT,
        Orbitrap,
        AdaptivePeakDetection,
        Simulation
    }
}
