using System;
using TopDown.Proteomics;
using TopDownProteomics.Biochemistry;

namespace TopDown
{
    /// <summary>
    /// A proteoform put forward for matching: the proteoform itself and one residue per sequence
    /// position, each wrapped by its modifications.
    /// </summary>
    public interface ICandidateProteoform : IDualMass
    {
        IResultChemicalProteoform Proteoform { get; }

        Memory<IResidue> Residues { get; }
    }
}
