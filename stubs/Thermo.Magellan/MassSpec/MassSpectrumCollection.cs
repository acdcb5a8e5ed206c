// Stand-in for the nodes' host program SDK (Thermo.Magellan.MassSpec): a batch of spectra passed between nodes, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thermo.Magellan.MassSpec
{
    public class MassSpectrumCollection : List<MassSpectrum>
    {
        public MassSpectrumCollection()
        {
        }

        public MassSpectrumCollection(int capacity) : base(capacity)
        {
        }

        public MassSpectrumCollection(IEnumerable<MassSpectrum> spectra) : base(spectra)
        {
        }
    }
}
