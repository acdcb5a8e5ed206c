// Stand-in for the nodes' host program SDK (Thermo.Magellan.BL.Processing): keeps the chromatograms nodes write, by file, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Thermo.Magellan.BL.Processing.Interfaces;
using Thermo.Magellan.MassSpec;

namespace Thermo.Magellan.BL.Processing
{
    public class SpectrumFileProcessingService : ISpectrumFileProcessingService
    {
        public SpectrumFileProcessingService()
        {
            Chromatograms = new Dictionary<int, Chromatogram>();
        }

        public IDictionary<int, Chromatogram> Chromatograms { get; private set; }

        public void WriteChromatogram(IProcessingNode node, int spectrumFileID, Chromatogram chromatogram)
        {
            Chromatograms[spectrumFileID] = chromatogram;
        }
    }
}
