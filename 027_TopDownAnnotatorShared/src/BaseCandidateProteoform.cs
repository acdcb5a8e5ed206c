/*
 * Builds an unmodified candidate proteoform from an isoform sequence. Create maps each letter to a
 * residue, computes the mass from those residues and links the result to a BiologicalProteoform
 * that points back at it. The instance is its own Proteoform and has no terminal or indexed
 * modifications, and it is the starting point that ModifiedCandidateProteoform wraps when a
 * modification is applied.
 */
using TopDown.Biochemistry;
using TopDown.Proteomics;
using TopDown.Search;
using TopDown.Tools;
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;
using static TopDown.Tools.ProteomicsUtilityExtended;

namespace TopDown.Annotator.Shared;
public class BaseCandidateProteoform: IModifyableResultCandidateProteoform
{
    public BaseCandidateProteoform(IResidue[] residues, string sequence, IDualMass mass)
    {
        Residues = residues;
        Sequence = sequence;
        Mass = mass;
    }

    public IResultChemicalProteoform Proteoform => this;

    public Memory<IResidue> Residues { get; }

    public IBiologicalProteoform BiologicalProteoform { get;  private set; }

    public IModificationIdentifier NTerminalModification => null;

    public IModificationIdentifier CTerminalModification => null;

    public ICollection<IIndexedModificationIdentifier> Modifications => null;

    private IDualMass Mass { get; }

    public string Sequence { get; }

    public double GetMass(MassType massType)
    {
        return Mass.GetMass(massType);
    }

    public bool CanApplyModification(IProteinFeature modification)
    {
        // A feature fits only when its start is not negative and its end lies within the sequence;
        // for a 10-letter sequence, indexes 0 through 9 pass.
        return modification.StartIndex >= 0 && modification.EndIndex < Sequence.Length;
    }

    public static BaseCandidateProteoform Create(ICandidateIsoformSequence candidateIsoformSequence, ICoreInformationProvider coreInformationProvider)
    {
        var residues = candidateIsoformSequence.Sequence.Select(coreInformationProvider.GetResidue).ToArray();
        var mass = residues.GetProteoformMassFromAminoAcids(coreInformationProvider);
        mass.GetMass(MassType.Monoisotopic);
        mass.GetMass(MassType.Average);
        var bcp = new BaseCandidateProteoform(residues, candidateIsoformSequence.Sequence, mass);
        var bcpp = new BiologicalProteoform(candidateIsoformSequence.Isoform,
            bcp,
            candidateIsoformSequence.AppliedSequenceFeatures,
            candidateIsoformSequence.StartIndex,
            candidateIsoformSequence.EndIndex);
        // Set after construction because the BiologicalProteoform needs this instance first.
        bcp.BiologicalProteoform = bcpp;
        return bcp;
    }
}
