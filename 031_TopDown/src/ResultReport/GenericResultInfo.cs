namespace TopDown.ResultReport
{
    /// <summary>
    /// The best hit of one result at an aggregation level (entry, isoform, proteoform or hit):
    /// Identifier names the result, ExternalId is its id at that level.
    /// </summary>
    public class GenericResultInfo
    {
        public int HitId { get; set; }

        public int ExternalId { get; set; }

        public string Identifier { get; set; }

        public string Description { get; set; }

        public double ScoreForDecoy { get; set; }

        public double GlobalQValue { get; set; }
    }
}
