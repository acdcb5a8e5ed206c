using System.Collections.Generic;
using System.Linq;
using TopDownProteomics.Chemistry;

namespace TopDown.Proteomics
{
    /// <summary>
    /// A candidate sequence of an isoform as a candidate warehouse stores it: the sequence with the
    /// features applied to make it and those that may still apply, its mass range in both mass
    /// types and what it covers of the isoform.
    /// </summary>
    public class CandidateIsoformSequence : ICandidateIsoformSequence
    {
        public CandidateIsoformSequence(IProteinIsoform isoform, IEnumerable<IProteinFeature> appliedSequenceFeatures, IEnumerable<IProteinFeature> possibleFeatures)
        {
            Isoform = isoform;
            AppliedSequenceFeatures = appliedSequenceFeatures?.ToList() ?? new List<IProteinFeature>();
            PossibleModifications = possibleFeatures?.ToList() ?? new List<IProteinFeature>();
        }

        public IProteinIsoform Isoform { get; }

        public string Sequence { get; set; }

        public ICollection<IProteinFeature> AppliedSequenceFeatures { get; }

        public ICollection<IProteinFeature> PossibleModifications { get; }

        /// <summary>
        /// The warehouse keeps no applied modifications, so none are applied.
        /// </summary>
        public ICollection<IProteinFeature> AppliedModifications { get; } = new List<IProteinFeature>();

        public double MinimumMonoisotopicMass { get; set; }

        public double MaximumMonoisotopicMass { get; set; }

        public double MinimumAverageMass { get; set; }

        public double MaximumAverageMass { get; set; }

        public bool IsSubsequence { get; set; }

        public bool ContainsNTerminus { get; set; }

        public bool ContainsCTerminus { get; set; }

        public bool ContainsEndogenousCleavage { get; set; }

        public bool ContainsSequenceVariant { get; set; }

        /// <summary>
        /// Where the sequence first stands in the isoform's sequence (-1 when it does not).
        /// </summary>
        public int StartIndex => Isoform?.Sequence?.IndexOf(Sequence ?? string.Empty) ?? -1;

        public int EndIndex => StartIndex < 0 ? -1 : StartIndex + (Sequence?.Length ?? 0) - 1;

        public double GetMinimumMass(MassType massType) => massType == MassType.Monoisotopic ? MinimumMonoisotopicMass : MinimumAverageMass;

        public double GetMaximumMass(MassType massType) => massType == MassType.Monoisotopic ? MaximumMonoisotopicMass : MaximumAverageMass;
    }
}
