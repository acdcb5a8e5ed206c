// Stand-in for the nodes' host program SDK (Thermo.Magellan.BL.Processing): reads the spectra of one input file, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Thermo.Magellan.MassSpec;

namespace Thermo.Magellan.BL.Processing
{
    public interface ISpectrumFileReader : IDisposable
    {
        int LastSpectrumNumber { get; }
        bool TransformSpectraToPeakLists { get; set; }
        double PercentBasePeakIntensityThresholdForPeakLists { get; set; }

        void Open(string path);
        Chromatogram ReadChromatogram(ChroTraceType traceType);
        IEnumerable<MassSpectrum> ReadFilteredSpectra(SpectrumFilter filter);
    }
}
