// Stand-in for the nodes' host program SDK (Thermo.Magellan.MassSpec): a mass tolerance with its unit, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thermo.Magellan.MassSpec
{
    /// <summary>
    /// Pairs a tolerance value with its unit; Parse reads the first space-separated number in
    /// invariant culture, and "ppm", "mmu" or "mda" in any case select their unit, while anything
    /// else means daltons.
    /// </summary>
    public struct MassTolerance
    {
        public MassTolerance(double tolerance, MassToleranceUnit unit) : this()
        {
            Tolerance = tolerance;
            Unit = unit;
        }

        /// <summary>No tolerance: zero daltons.</summary>
        public static MassTolerance Empty
        {
            get { return new MassTolerance(0, MassToleranceUnit.Da); }
        }

        public double Tolerance { get; set; }

        public MassToleranceUnit Unit { get; set; }

        /// <summary>Reads "10 ppm", "0.5 Da" or "5 mmu".</summary>
        public static MassTolerance Parse(string text)
        {
            var parts = text.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var value = double.Parse(parts[0], System.Globalization.CultureInfo.InvariantCulture);
            var unit = MassToleranceUnit.Da;
            if (parts.Length > 1)
            {
                var u = parts[1].ToLowerInvariant();
                if (u == "ppm") unit = MassToleranceUnit.Ppm;
                else if (u == "mmu" || u == "mda") unit = MassToleranceUnit.MmuOrMDa;
            }
            return new MassTolerance(value, unit);
        }

        public override string ToString()
        {
            return Tolerance.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + (Unit == MassToleranceUnit.Ppm ? "ppm" : Unit == MassToleranceUnit.Da ? "Da" : "mmu");
        }
    }
}
