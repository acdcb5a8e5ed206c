using System.Collections.Generic;
using System.Linq;
using TopDown.InstrumentData;
using TopDown.Search;

namespace TopDown.Results
{
    /// <summary>
    /// What a search found for one target.
    /// </summary>
    public class FragmentCoverage
    {
        private readonly List<MatchedTheoreticalFragment> _matchingFragments = new List<MatchedTheoreticalFragment>();

        public FragmentCoverage()
        {
        }

        public FragmentCoverage(Target target)
        {
            Target = target;
        }

        public Target Target { get; set; }

        /// <summary>
        /// The stored row id (0 until stored)
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Whether the coverage is of a decoy candidate (stored with it).
        /// </summary>
        public bool IsDecoy { get; set; }

        /// <summary>
        /// The hits of one candidate proteoform on the target.
        /// </summary>
        public ICollection<Hit> Hits { get; } = new List<Hit>();

        /// <summary>
        /// The theoretical fragments of the candidate that matched observed fragments.
        /// </summary>
        public ICollection<MatchedTheoreticalFragment> MatchingFragments => _matchingFragments;

        public int MatchingFragmentsCount => _matchingFragments.Count;

        public INeutralMassSummary MatchingPrecursor { get; set; }

        public int NTerminalIons { get; set; }

        public int CTerminalIons { get; set; }

        /// <summary>
        /// How many sequence tags the coverage's matches agree with (sequence-tag searches).
        /// </summary>
        public int MatchTagCounts { get; set; }

        public ProcessingRun ProcessingRun { get; set; }

        /// <summary>
        /// A new hit of the proteoform on this coverage, over the coverage's matching fragments,
        /// added to Hits. Its candidate carries the proteoform's stored masses and no residues or
        /// biological information.
        /// </summary>
        public Hit CreateAndAddNewHit(TopDown.Proteomics.ChemicalProteoform proteoform)
        {
            var candidate = TopDown.Search.CandidateProteoform.CreateWithCustomResidues(
                new TopDown.Search.ResultChemicalProteoform(proteoform, proteoform.MonoisotopicMass, proteoform.AverageMass, null),
                System.Array.Empty<TopDownProteomics.Biochemistry.IResidue>());
            var hit = new Hit(candidate, _matchingFragments);
            Hits.Add(hit);
            return hit;
        }

        public void AddMatchingTheoreticalFragments(IEnumerable<MatchedTheoreticalFragment> fragments)
        {
            _matchingFragments.AddRange(fragments);
        }

        /// <summary>
        /// A hit of the proteoform on this coverage's matching fragments (add them first: the hit
        /// counts its N- and C-terminal ions when made), added to Hits and pointing back here.
        /// </summary>
        public Hit CreateAndAddNewHit(ICandidateProteoform proteoform)
        {
            var hit = new Hit(proteoform, _matchingFragments) { FragmentCoverage = this };
            Hits.Add(hit);
            return hit;
        }
    }
}
