// Stand-in for the instrument vendor's data SDK (element and isotope-simulation types), written from
// the callers in ThermoFisher.CommonCore.Element; not the vendor's code.
using System;

namespace ThermoFisher.CommonCore.Element
{
    /// <summary>
    /// One part of the makeup of a simulated peak: Count atoms of element ElementIndex (its
    /// position in the parsed formula) carry isotope IsotopeIndex (its position in the element's
    /// isotope table).
    /// </summary>
    [Serializable]
    public class SimulatedIsotope
    {
        public SimulatedIsotope(int isotopeIndex, int elementIndex, int count)
        {
            IsotopeIndex = isotopeIndex;
            ElementIndex = elementIndex;
            Count = count;
        }

        public int IsotopeIndex { get; }

        public int ElementIndex { get; }

        public int Count { get; }

        public override string ToString()
        {
            return ElementIndex + ":" + IsotopeIndex + "x" + Count;
        }
    }
}
