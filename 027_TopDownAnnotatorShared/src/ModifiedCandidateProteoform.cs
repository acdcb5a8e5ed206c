/*
 * Applies one modification to a candidate proteoform without changing that candidate. Create
 * copies the residues, wraps the residue at the feature index in a ModifiedResidue, shifts both
 * masses by the modification's deltas and appends the feature to a copied modification list. The
 * result reuses the original's sequence, terminal modifications and isoform data, and it can be
 * wrapped again.
 */
using TopDown.Biochemistry;
using TopDown.Proteomics;
using TopDown.Search;
using TopDown.Tools;
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;
using static TopDown.Tools.ProteomicsUtilityExtended;

namespace TopDown.Annotator.Shared;

public class ModifiedCandidateProteoform : IModifyableResultCandidateProteoform
{
    public ModifiedCandidateProteoform(IModifyableResultCandidateProteoform original, IResidue[] residues, ICollection<IIndexedModificationIdentifier> allMods, IDualMass mass, IProteinFeature appliedFeature)
    {
        _original = original;
        Residues = residues;
        Modifications = allMods;
        _mass = mass;
        _appliedFeature = appliedFeature;
    }

    public IResultChemicalProteoform Proteoform => this;

    public Memory<IResidue> Residues { get; }

    private readonly IModifyableResultCandidateProteoform _original;
    private readonly IDualMass _mass;
    private readonly IProteinFeature _appliedFeature;

    public IBiologicalProteoform BiologicalProteoform { get; private set; }

    public string Sequence => _original.Sequence;

    public IModificationIdentifier NTerminalModification => _original.NTerminalModification;

    public IModificationIdentifier CTerminalModification => _original.CTerminalModification;

    public ICollection<IIndexedModificationIdentifier> Modifications { get; }

    public bool CanApplyModification(IProteinFeature modification)
    {
        // The check chains through every wrapped layer, so a feature must pass the base index
        // range test and must not collide with any feature applied before it.
        return _original.CanApplyModification(modification) && !_appliedFeature.CollidesWith(modification);
    }

    public double GetMass(MassType massType)
    {
        return _mass.GetMass(massType);
    }

    public static ModifiedCandidateProteoform Create(IModifyableResultCandidateProteoform original, IProteinFeature indexedModification, IModification modification)
    {
        if (original.CanApplyModification(indexedModification))
        {
            // The residues are copied into a new array so the original candidate keeps its
            // unmodified residues.
            var originalResidues = new IResidue[original.Residues.Length];
            original.Residues.CopyTo(originalResidues);
            var originalResidue = originalResidues[indexedModification.Index];
            originalResidues[indexedModification.Index] = new ModifiedResidue(originalResidue, modification);
            // For example, a monoisotopic mass of 1000.0 and a delta of +16.0 give 1016.0; the
            // average mass is shifted separately by its own delta.
            var mass = new MassPair(original.GetMass(MassType.Monoisotopic) + modification.GetDeltaMass(MassType.Monoisotopic), original.GetMass(MassType.Average) + modification.GetDeltaMass(MassType.Average));
            // A null list from the original becomes a new empty list before the feature is added.
            var modifications = original.Proteoform.Modifications?.ToList() ?? new List<IIndexedModificationIdentifier>();
            modifications.Add(indexedModification);

            var mpbp = new ModifiedCandidateProteoform(original, originalResidues, modifications, mass, indexedModification);
            var bp = new BiologicalProteoform(original.BiologicalProteoform.Isoform,
                mpbp,
                original.BiologicalProteoform.AppliedSequenceFeatures,
                original.BiologicalProteoform.StartIndex,
                original.BiologicalProteoform.EndIndex);
            mpbp.BiologicalProteoform = bp;
            return mpbp;
        }

        // Returns null when the original rejects the feature, so callers must check the result.
        return null;
    }
}
