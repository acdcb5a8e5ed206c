/*
 * Declares a protein isoform within its protein entry, with its features, its candidate sequences,
 * and flags for canonical, alternate, subsequence and terminal status.
 */
using System.Collections.Generic;

namespace TopDown.Proteomics
{
    public interface IProteinIsoform : IProteinIsoformSummary
    {
        IProteinEntry ProteinEntry { get; }
        /// <summary>
        /// Features and CandidateIsoformSequences both have setters, so callers can replace either
        /// collection.
        /// </summary>
        IReadOnlyCollection<IProteinFeature> Features { get; set; }
        bool IsCanonical { get; }
        bool IsSubsequence { get; }
        bool IsAlternateIsoform { get; }
        bool ContainsNTerminus { get; }
        bool ContainsCTerminus { get; }
        ICollection<ICandidateIsoformSequence> CandidateIsoformSequences { get; set; }
    }
}
