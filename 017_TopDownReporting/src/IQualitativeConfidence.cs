using TopDown.Results;

namespace TopDown.Reporting;

/// <summary>
/// A local (p- and q-value) or global (q-value) confidence of a hit at one aggregation level
/// </summary>
public interface IQualitativeConfidence
{
    AggregationLevel AggregationLevel { get; set; }

    int ExternalId { get; set; }

    double? Pvalue { get; set; }

    double? Qvalue { get; set; }

    double? GlobalQvalue { get; set; }
}
