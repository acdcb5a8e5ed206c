/*
 * Represents an inclusive residue range of another candidate proteoform. The residues are a slice
 * of the original's memory, and the chemical proteoform is a sub-view built from the same indices.
 * Mass queries go to the supplied mass object rather than being recomputed.
 */
using System;
using System.Collections.Generic;
using TopDown.Scoring.Lambda;
using TopDownProteomics;
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Proteomics;

namespace TopDown.Search;

public class SubCandidateProteoform : ICandidateProteoform, IDualMass, IProteoformScoreCalculationCache
{
    private readonly ICandidateProteoform _original;
    private readonly int _leftIndex;
    private readonly int _rightIndex;
    private readonly IResultChemicalProteoform _chemicalProteoform;
    private readonly IDualMass _mass;

    public SubCandidateProteoform(ICandidateProteoform original, int leftIndex, int rightIndex, IDualMass mass)
    {
        _original = original;
        _leftIndex = leftIndex;
        _rightIndex = rightIndex;
        _chemicalProteoform = new Proteomics.SubChemicalProteoform(original.Proteoform, leftIndex, rightIndex, mass);
        // This must follow the three field assignments above, which CreateSubSequenceArray reads.
        Residues = CreateSubSequenceArray();
        _mass = mass;
    }

    public IResultChemicalProteoform Proteoform => _chemicalProteoform;
    public System.Memory<IResidue> Residues { get; }

    private Memory<IResidue> CreateSubSequenceArray()
    {
        // Indices are inclusive: left 2 and right 5 give start 2 and length 4, so residues 2 to 5.
        // The slice shares storage with the original.
        return _original.Residues.Slice(_leftIndex, _rightIndex - _leftIndex + 1);
    }

    public IDictionary<string, IUnitArea>? UnitAreasByFragmentationMethod { get; set; }
    public double GetMass(TopDownProteomics.Chemistry.MassType massType)
    {
        return _mass.GetMass(massType);
    }
}
