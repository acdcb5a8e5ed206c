// Stand-in for the nodes' host program SDK (Thermo.Magellan.MassSpec): selects spectra by MS order and m/z of the precursor, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thermo.Magellan.MassSpec
{
    /// <summary>
    /// A spectrum matches when each set criterion holds; a new filter has none set and so matches
    /// every spectrum.
    /// </summary>
    public class SpectrumFilter
    {
        public MSOrderType MSOrder { get; set; }
        public double MinimumPrecursorMass { get; set; }
        public double MaximumPrecursorMass { get; set; }

        public bool IsMatching(MassSpectrum spectrum)
        {
            if (spectrum == null)
                return false;
            if (MSOrder != MSOrderType.Any && spectrum.ScanEvent.MSOrder != MSOrder)
                return false;
            var mass = spectrum.Precursor == null ? 0.0 : spectrum.Precursor.SinglyChargedMass.Mass;
            if (MinimumPrecursorMass > 0 && mass < MinimumPrecursorMass)
                return false;
            if (MaximumPrecursorMass > 0 && mass > MaximumPrecursorMass)
                return false;
            return true;
        }
    }
}
