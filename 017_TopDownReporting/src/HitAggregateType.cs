namespace TopDown.Reporting;

/// <summary>
/// How the scores of the hits grouped at one aggregation level make the group's score
/// </summary>
public enum HitAggregateType
{
    Max,
    Sum,
    Average
}
