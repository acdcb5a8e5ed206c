/*
 * Read-only view of one hit: its scores, mass difference, ion count and the proteoform it names,
 * with that proteoform's sequence and terminal modification ids.
 */
namespace TopDown.Domain.Results
{
    /// <summary>
    /// One search hit of a target as read back from a project file
    /// </summary>
    public class SearchHitSummary
    {
        public int HitId { get; set; }

        public int FragmentCoverageId { get; set; }

        /// <summary>
        /// Nullable, so a hit may have no matching precursor id.
        /// </summary>
        public int? MatchingPrecursorId { get; set; }

        public int TotalIons { get; set; }

        public double MassDifferenceDaltons { get; set; }

        public double ProbabilityScore { get; set; }

        public double ExpectedValueScore { get; set; }

        public int ProteoformId { get; set; }

        public string Sequence { get; set; }

        public string HashCode { get; set; }

        /// <summary>
        /// Null when no modification id is recorded for the N-terminus; the C-terminal one below
        /// works the same way.
        /// </summary>
        public int? NTerminalModificationId { get; set; }

        public int? CTerminalModificationId { get; set; }

        public double GlobalQValue { get; set; }

        public double CScore { get; set; }
    }
}
