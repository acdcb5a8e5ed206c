namespace TopDown.ResultReport
{
    /// <summary>
    /// One isoform of a protein entry in a result summary, with one score per requested result set.
    /// </summary>
    public class IsoformResultInfo : ISearchScoresArray
    {
        public int IsoformId { get; set; }

        public int EntryId { get; set; }

        public string AccessionNumber { get; set; }

        public string Sequence { get; set; }

        public string Description { get; set; }

        public double GlobalQValue { get; set; }

        public double?[] SearchScores { get; set; }
    }
}
