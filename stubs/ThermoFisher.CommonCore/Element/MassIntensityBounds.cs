// Stand-in for the instrument vendor's data SDK (element and isotope-simulation types), written from
// the callers in ThermoFisher.CommonCore.Element; not the vendor's code.
using System;

namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>
    /// A rectangle in mass and intensity: where a measured peak is expected.
    /// </summary>
    [Serializable]
    public struct MassIntensityBounds
    {
        public double LowMass { get; set; }

        public double HighMass { get; set; }

        public double LowIntensity { get; set; }

        public double HighIntensity { get; set; }

        public static MassIntensityBounds FromCenterAndDeltas(double mass, double intensity, double massDelta, double intensityDelta)
        {
            return new MassIntensityBounds
            {
                LowMass = mass - massDelta,
                HighMass = mass + massDelta,
                LowIntensity = intensity - intensityDelta,
                HighIntensity = intensity + intensityDelta
            };
        }

        public bool Contains(double mass, double intensity)
        {
            return mass >= LowMass && mass <= HighMass && intensity >= LowIntensity && intensity <= HighIntensity;
        }
    }
}
