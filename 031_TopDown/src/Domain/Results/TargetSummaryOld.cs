namespace TopDown.Domain.Results
{
    /// <summary>
    /// One target of a project file with its best score and retention-time / scan range
    /// </summary>
    public class TargetSummaryOld
    {
        public int Id { get; set; }

        public string Comment { get; set; }

        public double Mz { get; set; }

        public double? BestScore { get; set; }

        public double? MinRetentionTime { get; set; }

        public double? MaxRetentionTime { get; set; }

        public int? MinScanIndex { get; set; }

        public int? MaxScanIndex { get; set; }
    }
}
