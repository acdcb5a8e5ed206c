// Stand-in for the instrument vendor's data SDK (element and isotope-simulation types), written from
// the callers in ThermoFisher.CommonCore.Element; not the vendor's code.
using System;

namespace ThermoFisher.CommonCore.Element
{
    /// <summary>
    /// Settings of an isotope-pattern finder: mass tolerance in ppm, the charges to try and the
    /// lowest relative intensity (percent) of an isotope peak.
    /// </summary>
    [Serializable]
    public class IsotopePatternMatchingSettings
    {
        public double MassTolerancePpm { get; set; } = 10.0;

        public int MinCharge { get; set; } = 1;

        public int MaxCharge { get; set; } = 1;

        public double MinRelativeIntensityPercent { get; set; } = 1.0;
    }
}
