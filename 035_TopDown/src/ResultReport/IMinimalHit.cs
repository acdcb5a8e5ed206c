using System.Collections.Generic;
using TopDown.Proteomics;

namespace TopDown.ResultReport
{
    /// <summary>
    /// One scored search hit, with protein, modification, position and source scan details.
    /// </summary>
    public interface IMinimalHit
    {
        bool IsDecoy { get; }

        /// <summary>
        /// Nullable, because a hit may have no observed precursor mass.
        /// </summary>
        double? ObservedPrecursorMass { get; }        
        
        ICollection<IMatchingIon> MatchingFragmentIons { get; }
        
        /// <summary>
        /// Positions line up with the result set's ScoreTypes list, as noted on IResultSetSummary.
        /// </summary>
        double[] Scores { get; }

        /// <summary>
        /// Score used to rank decoy hits; compare with the result set's DecoyScoreIndex.
        /// </summary>
        double ScoreForDecoy { get; }

        /// <summary>
        /// UniProtId, EntryDescription, IsoformDescription and IsoformSequence are settable so
        /// accession mapping can update them after the hit is built.
        /// </summary>
        string UniProtId { get; set; }
        string EntryDescription { get; set; }

        string Accession { get; }

        string IsoformDescription { get; set; }

        string IsoformSequence { get; set; }

        int TaxonId { get; }

        string Sequence { get; }        
        
        /// <summary>
        /// Precise modification combinations, independent of the protein location so later
        /// it can be applied to the shorter version of the isoform sequence
        /// </summary>
        string ModificationHashCode { get; }

        double TheoreticalMassMonoisotopic { get; }

        double TheoreticalMassAverage { get; }

        /// <summary>
        /// Applied modification set Id at the N-terminal end
        /// </summary>
        string NTerminalModificationSetId { get; }

        /// <summary>
        /// Applied modification within the modification set at the N-terminal end
        /// </summary>
        int? NTerminalModificationId { get; }

        /// <summary>
        /// Applied modification set Id at the C-terminal end
        /// </summary>
        string CTerminalModificationSetId { get; }

        /// <summary>
        /// Applied modification within the modification set at the C-terminal end
        /// </summary>
        int? CTerminalModificationId { get; }

        /// <summary>
        /// StartIndex and EndIndex give the hit's position within the protein sequence.
        /// </summary>
        int StartIndex { get; }

        int EndIndex { get; }

        bool IsEndogenousCleavage { get;  }

        string ProteoformDescription { get; }

        ICollection<IProteinFeature> AppliedSequenceFeatures { get; }

        /// <summary>
        /// Name of the data file
        /// </summary>
        string DataFileName { get; }

        /// <summary>
        /// Scan numbers of the MS-related from which masses were derived
        /// </summary>
        ICollection<int> PrecursorScanNumbers { get; }
        
        /// <summary>
        ///Scan numbers of the MS/MS related scans from which fragmentation masses were derived.
        /// </summary>
        ICollection<int> FragmentScanNumbers { get; }
        
    }
}
