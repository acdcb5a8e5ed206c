// Stand-in for the nodes' host program SDK (Thermo.Magellan.BL.Processing): stores per-file results such as chromatograms, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Thermo.Magellan.BL.Processing.Interfaces;
using Thermo.Magellan.MassSpec;

namespace Thermo.Magellan.BL.Processing
{
    public interface ISpectrumFileProcessingService
    {
        void WriteChromatogram(IProcessingNode node, int spectrumFileID, Chromatogram chromatogram);
    }
}
