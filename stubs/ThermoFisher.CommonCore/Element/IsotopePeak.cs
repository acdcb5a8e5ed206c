// Stand-in for the instrument vendor's data SDK (element and isotope-simulation types), written from
// the callers in ThermoFisher.CommonCore.Element; not the vendor's code.
using System;

namespace ThermoFisher.CommonCore.Element
{
    /// <summary>
    /// One peak of an isotope cluster: A0 is the monoisotopic peak, A1 the next and so on.
    /// </summary>
    [Serializable]
    public class IsotopePeak
    {
        public double IsotopeMass { get; set; }

        public string IsotopeName { get; set; }

        public int IsotopeNumber { get; set; }

        public int LabelDataIndex { get; set; }
    }
}
