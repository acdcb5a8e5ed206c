/*
 * Stores ions dropped before charge assignment in the RejectedIon table. Unlike the Ion table,
 * there is no charge, and slope is nullable. It records which ThresholdEvent rejected the ion.
 * sqlite-net writes that enum as its integer value by default. Id is assigned on insert.
 */
using SQLite;
using TopDown.Cadmium.IO;

namespace TopDown.Cadmium.Database.Dto
{
    [Table("RejectedIon")]
    class RejectedIonDto
    {
        public static RejectedIonDto Wrap(RejectedIon ion)
        {
            return new RejectedIonDto()
            {
                ScanNumber = ion.ScanNumber,
                IonNumber = ion.IonNumber,
                Mz = ion.Mz,
                Slope = ion.Slope,
                RSquared = ion.RSquared,
                TimeOfBirth = ion.TimeOfBirth,
                TimeOfDeath = ion.TimeOfDeath,
                StoriGroupId = ion.StoriGroupId,
                RejectionEvent = ion.RejectionEvent
            };
        }

        #region Properties

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Indexed]
        public int StoriGroupId { get; set; }

        public int ScanNumber { get; set; }
        public int IonNumber { get; set; }
        public double Mz { get; set; }
        public double? Slope { get; set; }
        public double? RSquared { get; set; }
        public double? TimeOfBirth { get; set; }
        public double? TimeOfDeath { get; set; }
        /// <summary>
        /// The enum's numeric value matches the Order column of ThresholdAggregate, so the two
        /// tables can be joined on it.
        /// </summary>
        public ThresholdEvent RejectionEvent { get; set; }

        #endregion
    }
}
