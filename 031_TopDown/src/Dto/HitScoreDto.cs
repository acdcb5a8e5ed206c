/*
 * Stores one score value per hit and score type id in long form, one row per pair.
 */
using SQLite;

namespace TopDown.Dto;

[Table("HitScore")]
internal class HitScoreDto {
    public static HitScoreDto Wrap(int hitId, int scoreTypeId, double value) {
        return new HitScoreDto {
            HitId = hitId,
            ScoreTypeId = scoreTypeId,
            Value = value
        };
    }

    /// <summary>
    /// A named index over HitId and ScoreTypeId, plus one over ScoreTypeId alone.
    /// </summary>
    [MultipleIndexed(Name = "HitScore_HitId_ScoreTypeId")]
    public int HitId { get; set; }

    [MultipleIndexed(Name = "HitScore_ScoreTypeId")]
    [MultipleIndexed(Name = "HitScore_HitId_ScoreTypeId")]
    public int ScoreTypeId { get; set; }

    public double Value { get; set; }
}
