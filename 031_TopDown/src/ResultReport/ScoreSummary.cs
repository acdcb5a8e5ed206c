namespace TopDown.ResultReport
{
    /// <summary>
    /// One score of a hit with its score type.
    /// </summary>
    public class ScoreSummary
    {
        public IScoreType ScoreType { get; set; }

        public double Value { get; set; }
    }
}
