using ThermoFisher.CommonCore.Data;
using ThermoFisher.CommonCore.Data.Business;

namespace ThermoFisher.CommonCore.Element
{
    /// <summary>
    /// What a profile creator sees of the profile builder: the centroids to turn into a profile,
    /// their mass range and resolving power, the threshold for centroiding, and SetResults to
    /// hand back a profile made elsewhere.
    /// </summary>
    public interface IProfileBuilder
    {
        SimulationResult[] Pattern { get; set; }

        Range ScanDataRange { get; }

        int ResolvingPower { get; set; }

        double CalculateCentroinderThreshold();

        void SetResults(ProfileResult result);
    }
}
