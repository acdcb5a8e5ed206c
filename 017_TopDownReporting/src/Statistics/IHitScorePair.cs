namespace TopDown.Reporting.Statistics;

/// <summary>
/// A hit and the score it is ranked by
/// </summary>
public interface IHitScorePair<out T>
{
    T Hit { get; }

    double Score { get; }
}
