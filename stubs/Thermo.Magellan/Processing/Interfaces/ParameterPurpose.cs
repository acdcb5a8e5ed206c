// Stand-in for the nodes' host program SDK (Thermo.Magellan.BL.Processing.Interfaces): what a parameter is meant for, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thermo.Magellan.BL.Processing.Interfaces
{
    public enum ParameterPurpose
    {
        None,
        Tolerances,
        PrecursorMasses,
        FragmentMasses,
        PrecursorMassTolerance,
        PrecursorTolerance,
        FragmentTolerance,
        FragmentMassTolerance,
        FragmentTagTolerance,
        BiomarkerFragmentTolerance,
        FixedModifications,
        FastaDatabase,
        Enzyme,
        AlgorithmSpecific,
        PeptideSearch
    }
}
