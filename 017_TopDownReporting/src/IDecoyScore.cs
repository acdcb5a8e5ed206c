using TopDown.Results;

namespace TopDown.Reporting;

/// <summary>
/// The score of one decoy at one aggregation level
/// </summary>
public interface IDecoyScore
{
    AggregationLevel AggregationLevel { get; }

    double Score { get; }
}
