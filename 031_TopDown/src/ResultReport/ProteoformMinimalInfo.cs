namespace TopDown.ResultReport
{
    /// <summary>
    /// One hit of a proteoform: its data file, global q-value and one score per requested score type.
    /// </summary>
    public class ProteoformMinimalInfo : ISearchScoresArray
    {
        public int ProteoformId { get; set; }

        public int ProteoformRecordNum { get; set; }

        public int HitId { get; set; }

        public double GlobalQValue { get; set; }

        public double?[] SearchScores { get; set; }

        public int DataFileId { get; set; }

        public string DataFileName { get; set; }

        public string DataFilePath { get; set; }
    }
}
