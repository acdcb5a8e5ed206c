// Stand-in for the instrument vendor's data SDK (element and isotope-simulation types), written from
// the callers in ThermoFisher.CommonCore.Element; not the vendor's code.
namespace ThermoFisher.CommonCore.Element
{
    /// <summary>
    /// Peak settings for a simulated isotope pattern.
    /// </summary>
    public interface IPatternInput
    {
        double Baseline { get; set; }

        double Noise { get; set; }

        double Intensity { get; set; }

        double Mass { get; set; }

        int Resolution { get; set; }
    }
}
