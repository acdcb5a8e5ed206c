/*
 * Carries one search hit with no logic of its own: whether it is a decoy, its scores, the entry,
 * isoform and proteoform it names, theoretical and observed masses, matched ions, and the data
 * file and scans it came from. Nothing here checks that these values agree with each other.
 */
using System.Collections.Generic;
using TopDown.Proteomics;

namespace TopDown.ResultReport
{
    /// <summary>
    /// One scored search hit as a result-set generator reads it, every value settable.
    /// </summary>
    public class MinimalHit : IMinimalHit
    {
        public bool IsDecoy { get; set; }

        /// <summary>
        /// Nullable, because a hit can lack an observed precursor mass.
        /// </summary>
        public double? ObservedPrecursorMass { get; set; }

        public ICollection<IMatchingIon> MatchingFragmentIons { get; set; }

        public double[] Scores { get; set; }

        public double ScoreForDecoy { get; set; }

        public string UniProtId { get; set; }

        public string EntryDescription { get; set; }

        public string Accession { get; set; }

        public string IsoformDescription { get; set; }

        public string IsoformSequence { get; set; }

        public int TaxonId { get; set; }

        public string Sequence { get; set; }

        public string ModificationHashCode { get; set; }

        public double TheoreticalMassMonoisotopic { get; set; }

        public double TheoreticalMassAverage { get; set; }

        public string NTerminalModificationSetId { get; set; }

        /// <summary>
        /// Together with NTerminalModificationSetId, this names the N-terminal modification as a
        /// set plus an id within that set; a null id names none.
        /// </summary>
        public int? NTerminalModificationId { get; set; }

        public string CTerminalModificationSetId { get; set; }

        public int? CTerminalModificationId { get; set; }

        public int StartIndex { get; set; }

        public int EndIndex { get; set; }

        public bool IsEndogenousCleavage { get; set; }

        public string ProteoformDescription { get; set; }

        public ICollection<IProteinFeature> AppliedSequenceFeatures { get; set; }

        public string DataFileName { get; set; }

        public ICollection<int> PrecursorScanNumbers { get; set; }

        public ICollection<int> FragmentScanNumbers { get; set; }
    }
}
