namespace TopDown.ResultReport
{
    /// <summary>
    /// The decoy-comparable score of one forward (target) hit and its global q-value.
    /// </summary>
    public class ForwardHitData
    {
        public ForwardHitData(double score, double globalQValue)
        {
            Score = score;
            GlobalQValue = globalQValue;
        }

        public double Score { get; }

        public double GlobalQValue { get; }
    }
}
