// Stand-in for the nodes' host program SDK (Thermo.Magellan.BL.Processing): gives new spectra their IDs, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Thermo.Magellan.BL.Processing.Interfaces;
using Thermo.Magellan.MassSpec;

namespace Thermo.Magellan.BL.Processing
{
    public class SpectrumProcessingService
    {
        private int _lastSpectrumID;

        /// <summary>Gives a spectrum made by a node a new, unique spectrum ID.</summary>
        public void InitializeSpectrum(IProcessingNode node, MassSpectrum spectrum)
        {
            spectrum.Header.SpectrumID = System.Threading.Interlocked.Increment(ref _lastSpectrumID);
        }
    }
}
