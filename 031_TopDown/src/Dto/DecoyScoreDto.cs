/*
 * Stores one decoy score per result set and aggregation level. There is no key or unique index, so
 * nothing stops duplicate pairs.
 */
using SQLite;
using TopDown.Reporting;
using TopDown.Results;

namespace TopDown.Dto;

[Table("DecoyScore")]
internal class DecoyScoreDto {
    public static DecoyScoreDto Wrap(IDecoyScore score, int resultSetId) {
        return new DecoyScoreDto {
            ResultSetId = resultSetId,
            AggregationLevel = score.AggregationLevel,
            Score = score.Score
        };
    }

    [Indexed]
    public int ResultSetId { get; set; }
    public AggregationLevel AggregationLevel { get; set; }
    public double Score { get; set; }
}
