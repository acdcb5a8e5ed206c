namespace TopDown.ResultReport
{
    /// <summary>
    /// One row of the Proteoforms page: a proteoform (by record number), its entry's accession, its
    /// global q-value, mass and one score per requested score type.
    /// </summary>
    public class ProteoformCentricInfo : ISearchScoresArray
    {
        public int ProteoformId { get; set; }

        public int ProteoformRecordNum { get; set; }

        public string Accession { get; set; }

        public double GlobalQValue { get; set; }

        public double?[] SearchScores { get; set; }

        public double Mass { get; set; }
    }
}
