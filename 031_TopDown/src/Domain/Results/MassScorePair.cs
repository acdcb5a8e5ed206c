namespace TopDown.Domain.Results
{
    /// <summary>
    /// An observed precursor mass with the probability score of a hit on it
    /// </summary>
    public class MassScorePair
    {
        public double Mass { get; set; }

        public double ProbabilityScore { get; set; }
    }
}
