namespace TopDown.Domain.Results
{
    /// <summary>
    /// The best probability score found for one matching precursor
    /// </summary>
    public class BestHitResult
    {
        public int MatchingPrecursorId { get; set; }

        public double BestScore { get; set; }
    }
}
