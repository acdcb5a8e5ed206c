// Stand-in for the nodes' host program SDK (Thermo.Magellan.BL.Processing): opens a reader for an input file, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thermo.Magellan.BL.Processing
{
    public class SpectrumFileReaderFactory
    {
        /// <summary>Every input file is read as the stand-in's own spectrum file (see SpectrumFileWriter).</summary>
        public ISpectrumFileReader CreateSpectrumFileReader(string virtualFileName)
        {
            return new SpectrumFileReader();
        }
    }
}
