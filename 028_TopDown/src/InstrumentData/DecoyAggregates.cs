namespace TopDown.InstrumentData
{
    /// <summary>
    /// Running sums over the decoy hits of a run: count, sum of scores and sum of log scores (what a gamma fit needs)
    /// </summary>
    public class DecoyAggregates
    {
        public DecoyAggregates()
        {
        }

        public DecoyAggregates(int decoyHitCount, double decoySumScores, double decoySumLogScores)
        {
            DecoyHitCount = decoyHitCount;
            DecoySumScores = decoySumScores;
            DecoySumLogScores = decoySumLogScores;
        }

        public virtual int DecoyHitCount { get; set; }

        public virtual double DecoySumScores { get; set; }

        public virtual double DecoySumLogScores { get; set; }
    }
}
