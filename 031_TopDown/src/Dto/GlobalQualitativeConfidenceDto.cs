/*
 * Stores the global q-value of a hit at one aggregation level, with the external id of the
 * aggregated entity. Wrap takes the hit id from the caller and the other three values from the
 * confidence.
 */
using SQLite;
using TopDown.Reporting;
using TopDown.Results;

namespace TopDown.Dto;

[Table("GlobalQualitativeConfidence")]
internal class GlobalQualitativeConfidenceDto {
    public static GlobalQualitativeConfidenceDto Wrap(IQualitativeConfidence confidence, int hitId) {
        
        return new GlobalQualitativeConfidenceDto {
            HitId = hitId,
            AggregationLevel = confidence.AggregationLevel,
            ExternalId = confidence.ExternalId,
            GlobalQvalue = confidence.GlobalQvalue
        };
    }

    /// <summary>
    /// The named index pairs HitId with AggregationLevel and is marked unique, so each hit should
    /// have one row per level. A second named index pairs AggregationLevel with ExternalId.
    /// </summary>
    [MultipleIndexed, MultipleIndexed(Name = "GlobalQualitativeConfidence_AggregationLevel_HitId", Unique = true)]
    public int HitId { get; set; }

    [MultipleIndexed(Name = "GlobalQualitativeConfidence_AggregationLevel_HitId", Unique = true)]
    [MultipleIndexed(Name = "GlobalQualitativeConfidence_AggregationLevel_ExternalId")]
    public AggregationLevel AggregationLevel { get; set; }

    [MultipleIndexed(Name = "GlobalQualitativeConfidence_AggregationLevel_ExternalId")]
    public int ExternalId { get; set; }

    /// <summary>
    /// Nullable, so a confidence without a q-value is stored as null rather than 0.
    /// </summary>
    [MultipleIndexed]
    public double? GlobalQvalue { get; set; }
}
