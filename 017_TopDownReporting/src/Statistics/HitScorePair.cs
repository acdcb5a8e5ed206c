namespace TopDown.Reporting.Statistics;

/// <summary>
/// A hit and the score it is ranked by
/// </summary>
public class HitScorePair<T> : IHitScorePair<T>
{
    public HitScorePair(T hit, double score)
    {
        Hit = hit;
        Score = score;
    }

    public T Hit { get; }

    public double Score { get; }
}
