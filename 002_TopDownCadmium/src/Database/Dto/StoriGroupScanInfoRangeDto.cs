/*
 * Stores a scan-number range and its scan filter for one group. The group id is passed to Wrap
 * separately rather than read from the range. ScanFilter defaults to an empty string, so a bare
 * row never holds NULL there.
 */
using SQLite;
using TopDown.Cadmium.Transients;

namespace TopDown.Cadmium.Database.Dto
{
    [Table("StoriGroupScanInfoRange")]
    class StoriGroupScanInfoRangeDto : IScanInfoRange
    {
        public static StoriGroupScanInfoRangeDto Wrap(int storiGroupId, IScanInfoRange range)
        {
            return new StoriGroupScanInfoRangeDto
            {
                StoriGroupId = storiGroupId,
                ScanFilter = range.ScanFilter,
                Start = range.Start,
                End = range.End
            };
        }

        #region Properties

        [PrimaryKey, AutoIncrement] public int Id { get; set; }
        [Indexed] public int StoriGroupId { get; set; }
        public int Start { get; set; }
        public int End { get; set; }
        public string ScanFilter { get; set; } = string.Empty;

        #endregion
    }
}
