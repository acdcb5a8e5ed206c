/*
 * Declares one candidate sequence taken from a protein isoform. It carries the features applied to
 * it and its possible and applied modifications, mass bounds for either mass type, flags for
 * termini, endogenous cleavage and sequence variants, and its start and end indexes.
 */
using System.Collections.Generic;
using TopDownProteomics.Chemistry;

namespace TopDown.Proteomics
{
    public interface ICandidateIsoformSequence
    {
        IProteinIsoform Isoform { get; }
        string Sequence { get; }
        ICollection<IProteinFeature> AppliedSequenceFeatures { get; }
        ICollection<IProteinFeature> PossibleModifications { get; }
        ICollection<IProteinFeature> AppliedModifications { get; }
        double GetMinimumMass(MassType massType);
        double GetMaximumMass(MassType massType);
        bool IsSubsequence { get; }
        bool ContainsNTerminus { get; }
        bool ContainsCTerminus { get; }
        bool ContainsEndogenousCleavage { get; }
        bool ContainsSequenceVariant { get; }
        int StartIndex { get; }
        int EndIndex { get; }
    }
}
