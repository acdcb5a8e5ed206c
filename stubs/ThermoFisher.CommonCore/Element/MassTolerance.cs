// Stand-in for the instrument vendor's data SDK (element and isotope-simulation types), written from
// the callers in ThermoFisher.CommonCore.Element; not the vendor's code.
using System;
using ThermoFisher.CommonCore.Data.Business;

namespace ThermoFisher.CommonCore.Element
{
    /// <summary>
    /// A mass tolerance: a value and its unit (amu, mmu or ppm). The default is 5 ppm.
    /// </summary>
    [Serializable]
    public class MassTolerance
    {
        public MassTolerance()
        {
            Value = 5.0;
            Mode = ToleranceMode.Ppm;
        }

        public MassTolerance(double value, ToleranceMode mode)
        {
            Value = value;
            Mode = mode;
        }

        public MassTolerance(MassTolerance from)
        {
            Value = from.Value;
            Mode = from.Mode;
        }

        public double Value { get; set; }

        public ToleranceMode Mode { get; set; }

        /// <summary>
        /// The half width of the window at this mass, in amu.
        /// </summary>
        public double GetToleranceInAmu(double mass)
        {
            switch (Mode)
            {
                case ToleranceMode.Mmu:
                    return Value / 1000.0;
                case ToleranceMode.Ppm:
                    return Value * Math.Abs(mass) / 1e6;
                default:
                    return Value;
            }
        }

        /// <summary>
        /// The window mass ± tolerance.
        /// </summary>
        public void GetMassLimits(double mass, out double low, out double high)
        {
            double delta = GetToleranceInAmu(mass);
            low = mass - delta;
            high = mass + delta;
        }
    }
}
