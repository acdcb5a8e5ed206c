/*
 * Per-scan ion counts for one group, stored in the ScanIonCount table. There are four tallies:
 * total, preprocessed, processed and charge-assigned. Wrap copies all four along with the scan
 * number and group id; Id is assigned on insert.
 */
using SQLite;
using TopDown.Cadmium.IO;

namespace TopDown.Cadmium.Database.Dto
{
    [Table("ScanIonCount")]
    class ScanIonCountDto : IScanIonCount
    {
        public static ScanIonCountDto Wrap(IScanIonCount scanIonCount)
        {
            return new ScanIonCountDto
            {
                ScanNumber = scanIonCount.ScanNumber,
                Total = scanIonCount.Total,
                Preprocessed = scanIonCount.Preprocessed,
                Processed = scanIonCount.Processed,
                ChargeAssigned = scanIonCount.ChargeAssigned,
                StoriGroupId = scanIonCount.StoriGroupId,
            };
        }

        #region Properties

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Indexed]
        public int StoriGroupId { get; set; }

        public int ScanNumber { get; set; }
        public int Total { get; set; }
        public int Preprocessed { get; set; }
        public int Processed { get; set; }
        public int ChargeAssigned { get; set; }

        #endregion
    }
}
