/*
 * Copies the name, description, keyword, display format, bad and good value range bounds,
 * log-scale flag and score direction of an IScoreType into a ScoreType row. The Id is left for
 * SQLite to fill on insert through the auto-increment primary key.
 */
using SQLite;
using TopDown.Reporting;
using TopDown.ResultReport;

namespace TopDown.Dto
{
    [Table("ScoreType")]
    internal class ScoreTypeDto
    {
        public static ScoreTypeDto Wrap(IScoreType scoreType)
        {
            var a = new ScoreTypeDto()
            {
                Name = scoreType.Name,
                Description = scoreType.Description,
                Keyword = scoreType.Keyword,
                Format = scoreType.Format,
                BadValueRange = scoreType.BadValueRange,
                GoodValueRange = scoreType.GoodValueRange,
                IsLogScale = scoreType.IsLogScale,
                ScoreDirection = scoreType.ScoreDirection
            };

            return a;
        }

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Keyword { get; set; }
        public string Format { get; set; }
        /// <summary>
        /// Both range bounds are stored as given. Nothing here checks them against each other or
        /// against ScoreDirection.
        /// </summary>
        public double BadValueRange { get; set; }
        public double GoodValueRange { get; set; }
        public bool IsLogScale { get; set; }
        public ScoreDirection ScoreDirection { get; set; }
    }
}
