namespace TopDown.Digestion.Neuro
{
    /// <summary>
    /// One predicted cleavage site: its index in the sequence, the fitted probability of a cut
    /// there with its lower and upper bounds, and an error term.
    /// </summary>
    public interface INeuroPredCutSite
    {
        int Index { get; }
        double Probability { get; }
        double LowerProbability { get; }
        double UpperProbability { get; }
        double Error { get; }
    }
}
