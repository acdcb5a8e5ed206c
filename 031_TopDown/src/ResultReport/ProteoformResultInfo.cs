using System.Collections.Generic;

namespace TopDown.ResultReport
{
    /// <summary>
    /// A proteoform with its best hit: the stretch of the isoform it covers, its modifications (as the
    /// modification hash and the terminal modification ids), masses, data file, scores and matched ions.
    /// </summary>
    public class ProteoformResultInfo
    {
        public int ProteoformId { get; set; }

        public int ProteoformRecordNum { get; set; }

        public int HitId { get; set; }

        public int FragmentCoverageId { get; set; }

        public double GlobalQValue { get; set; }

        public int StartIndex { get; set; }

        public int EndIndex { get; set; }

        public string Sequence { get; set; }

        public string HashCode { get; set; }

        public int? NTerminalModificationId { get; set; }

        public int? CTerminalModificationId { get; set; }

        public double TheoreticalMonoisotopicMass { get; set; }

        /// <summary>
        /// Null when the hit has no observed precursor.
        /// </summary>
        public double? ObservedMonoisotopicMass { get; set; }

        /// <summary>
        /// Theoretical minus observed mass; null without an observed precursor.
        /// </summary>
        public double? MassDifferenceDaltons { get; set; }

        public bool HasPrecursor { get; set; }

        public int DataFileId { get; set; }

        public string DataFileName { get; set; }

        public string DataFilePath { get; set; }

        public ICollection<ScoreSummary> Scores { get; set; }

        public ICollection<IMatchingIon> MatchingFragmentIons { get; set; }
    }
}
