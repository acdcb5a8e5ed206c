namespace TopDown.ResultReport
{
    /// <summary>
    /// One protein entry of a result summary: its best (lowest) global q-value and one score per
    /// requested result set (null where the set has no hit for it).
    /// </summary>
    public class ProteinEntryResultInfo : ISearchScoresArray
    {
        public int Id { get; set; }

        public string Accession { get; set; }

        public string UniprotId { get; set; }

        public string Description { get; set; }

        public double GlobalQValue { get; set; }

        public double?[] SearchScores { get; set; }
    }
}
