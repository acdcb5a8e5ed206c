namespace TopDown.ResultReport
{
    /// <summary>
    /// The decoy-comparable score of one forward (target) hit and its global q-value.
    /// </summary>
    public class ForwardHitData
    {
        public ForwardHitData(double score, double qValue)
        {
            Score = score;
            QValue = qValue;
        }

        public double Score { get; }

        public double QValue { get; }
    }
}
