// Stand-in for the instrument vendor's data SDK (element and isotope-simulation types), written from
// the callers in ThermoFisher.CommonCore.Element; not the vendor's code.
using System;
using System.Collections.Generic;

namespace ThermoFisher.CommonCore.Element
{
    /// <summary>
    /// One simulated peak or profile point: mass, abundance, charge and, when asked for, the
    /// isotopes that make it up.
    /// </summary>
    [Serializable]
    public struct SimulationResult
    {
        public double Mass { get; set; }

        public double Abundance { get; set; }

        public short Charge { get; set; }

        public List<SimulatedIsotope> InternalIsotopes { get; set; }

        public double IntensityTheory { get { return Abundance; } }

        public override string ToString()
        {
            return Mass.ToString("F5") + " " + Abundance.ToString("G6");
        }

        /// <summary>
        /// Sorts count entries from start by increasing mass.
        /// </summary>
        public static void SortInMassOrder(SimulationResult[] data, int start, int count)
        {
            Array.Sort(data, start, count, MassComparer.Instance);
        }

        /// <summary>
        /// Sorts count entries from start by increasing abundance (the element tables keep their
        /// largest entry last).
        /// </summary>
        public static void SortInAbundanceOrder(SimulationResult[] data, int start, int count)
        {
            Array.Sort(data, start, count, AbundanceComparer.Instance);
        }

        private sealed class MassComparer : IComparer<SimulationResult>
        {
            public static readonly MassComparer Instance = new MassComparer();

            public int Compare(SimulationResult x, SimulationResult y)
            {
                return x.Mass.CompareTo(y.Mass);
            }
        }

        private sealed class AbundanceComparer : IComparer<SimulationResult>
        {
            public static readonly AbundanceComparer Instance = new AbundanceComparer();

            public int Compare(SimulationResult x, SimulationResult y)
            {
                return x.Abundance.CompareTo(y.Abundance);
            }
        }
    }
}
