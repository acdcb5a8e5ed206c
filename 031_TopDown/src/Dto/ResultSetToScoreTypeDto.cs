/*
 * Links a result set to a score type in the ResultSetToScoreType table, with flags for whether
 * that score type is the default and whether it is visible for the set. Wrap only copies its four
 * arguments. The table declares no primary key.
 */
using SQLite;
using TopDown.Database;
using TopDown.Reporting;

namespace TopDown.Dto
{
    [Table("ResultSetToScoreType")]
    internal class ResultSetToScoreTypeDto
    {
        public static ResultSetToScoreTypeDto Wrap(int resultSetId, int scoreTypeId, bool isDefault, bool isVisible)
        {
            var a = new ResultSetToScoreTypeDto()
            {
                ResultSetId = resultSetId,
                ScoreTypeId = scoreTypeId,
                IsDefault = isDefault,
                IsVisible = isVisible
            };

            return a;
        }

        /// <summary>
        /// ResultSetId carries two MultipleIndexed names. It is grouped with ScoreTypeId and
        /// IsVisible under one name and with IsDefault under the other.
        /// </summary>
        [MultipleIndexed(Name = "ResultSetToScoreType_ResultSetId_ScoreTypeId_IsVisible")]
        [MultipleIndexed(Name = "ResultSetToScoreType_ResultSetId_IsDefault")]
        public int ResultSetId { get; set; }

        /// <summary>
        /// Besides the shared three-column name, ScoreTypeId has a MultipleIndexed name of its own.
        /// </summary>
        [MultipleIndexed(Name = "ResultSetToScoreType_ResultSetId_ScoreTypeId_IsVisible")]
        [MultipleIndexed(Name = "ResultSetToScoreType_ScoreTypeId")]
        public int ScoreTypeId { get; set; }

        [MultipleIndexed(Name = "ResultSetToScoreType_ResultSetId_IsDefault")]
        public bool IsDefault { get; set; }

        [MultipleIndexed(Name = "ResultSetToScoreType_ResultSetId_ScoreTypeId_IsVisible")]
        public bool IsVisible { get; set; }
    }
}
