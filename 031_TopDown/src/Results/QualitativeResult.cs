namespace TopDown.Results
{
    /// <summary>
    /// The p- and q-values of one identification at one aggregation level (project files)
    /// </summary>
    public class QualitativeResult
    {
        public int Id { get; set; }

        public AggregationLevel AggregationLevel { get; set; }

        /// <summary>
        /// Identifier of what is identified at that level (proteoform, isoform or entry)
        /// </summary>
        public int ExternalId { get; set; }

        public double Pvalue { get; set; }

        public double Qvalue { get; set; }

        public double GlobalQvalue { get; set; }

        public int FragmentCoverageId { get; set; }
    }
}
