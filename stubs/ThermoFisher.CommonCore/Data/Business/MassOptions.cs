// Stand-in for the instrument vendor's CommonCore data SDK (raw-file data).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>Mass tolerance and display precision used by chromatograms and averaging.</summary>
    public class MassOptions
    {
        public MassOptions()
        {
            Tolerance = 0.5;
            ToleranceUnits = ToleranceUnits.amu;
            Precision = 2;
        }

        public MassOptions(double tolerance, ToleranceUnits toleranceUnits, int precision)
        {
            Tolerance = tolerance;
            ToleranceUnits = toleranceUnits;
            Precision = precision;
        }

        public double Tolerance { get; set; }
        public ToleranceUnits ToleranceUnits { get; set; }
        public int Precision { get; set; }

        /// <summary>The tolerance in mass units at the given mass.</summary>
        public double GetToleranceAtMass(double mass)
        {
            switch (ToleranceUnits)
            {
                case ToleranceUnits.mmu:
                    return Tolerance / 1000.0;
                case ToleranceUnits.ppm:
                    return Math.Abs(mass) * Tolerance * 1e-6;
                default:
                    return Tolerance;
            }
        }
    }
}
