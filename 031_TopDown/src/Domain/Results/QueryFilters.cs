namespace TopDown.Domain.Results
{
    /// <summary>
    /// Score limits a project-file query keeps hits within
    /// </summary>
    public class QueryFilters
    {
        public double MaximumProbabilityScore { get; set; }

        public double MinimumHitParsimonyScore { get; set; }
    }
}
