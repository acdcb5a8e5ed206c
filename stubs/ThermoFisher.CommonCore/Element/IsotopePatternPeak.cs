// Stand-in for the instrument vendor's data SDK (element and isotope-simulation types), written from
// the callers in ThermoFisher.CommonCore.Element; not the vendor's code.
using System;
using System.Collections.Generic;

namespace ThermoFisher.CommonCore.Element
{
    /// <summary>
    /// A peak given to an isotope-pattern finder. PeakType 0 marks a monoisotopic peak, n the nth
    /// isotope peak; DaughterPeaks holds the list positions of a monoisotopic peak's isotope
    /// peaks and LabelIndex the peak's position in the caller's label data.
    /// </summary>
    [Serializable]
    public class IsotopePatternPeak
    {
        public IsotopePatternPeak()
        {
            DaughterPeaks = new List<int>();
        }

        public double Mass { get; set; }

        public double Intensity { get; set; }

        public int PeakType { get; set; }

        public int LabelIndex { get; set; }

        public List<int> DaughterPeaks { get; }
    }
}
