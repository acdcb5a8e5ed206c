// Stand-in for the instrument vendor's data SDK (element and isotope-simulation types), written from
// the callers in ThermoFisher.CommonCore.Element; not the vendor's code.
using System;

namespace ThermoFisher.CommonCore.Element
{
    /// <summary>
    /// Limits on the rings-plus-double-bonds equivalent of a candidate formula. Low and High are
    /// absolute unless PerThousandMass is set, in which case they are given per 1000 u of the
    /// target mass (useful for large molecules). The default is -1 to 100.
    /// </summary>
    [Serializable]
    public class RDBLimit
    {
        public RDBLimit()
        {
            Low = -1.0;
            High = 100.0;
        }

        public RDBLimit(double low, double high)
        {
            Low = low;
            High = high;
        }

        public RDBLimit(RDBLimit from)
        {
            Low = from.Low;
            High = from.High;
            PerThousandMass = from.PerThousandMass;
        }

        public double Low { get; set; }

        public double High { get; set; }

        public bool PerThousandMass { get; set; }

        public double GetRDBLimitLow(double mass)
        {
            return PerThousandMass ? Low * mass / 1000.0 : Low;
        }

        public double GetRDBLimitHigh(double mass)
        {
            return PerThousandMass ? High * mass / 1000.0 : High;
        }
    }
}
