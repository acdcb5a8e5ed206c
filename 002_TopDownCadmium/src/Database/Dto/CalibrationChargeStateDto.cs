/*
 * Maps per-charge calibration data into rows of the CalibrationChargeState table. One overload
 * reads MeanSlope from CalibrationChargeState, and the other reads Mean from ISingleChargeData;
 * both store it as Slope. Id is left at 0 so SQLite's autoincrement assigns it on insert.
 */
using SQLite;
using TopDown.Cadmium.IO;

namespace TopDown.Cadmium.Database.Dto
{
    [Table("CalibrationChargeState")]
    public class CalibrationChargeStateDto
    {
        public static CalibrationChargeStateDto Wrap(CalibrationChargeState calibrationIo)
        {
            return new CalibrationChargeStateDto
            {
                Charge = calibrationIo.Charge,
                Slope = calibrationIo.MeanSlope,
                StandardDeviation = calibrationIo.StandardDeviation
            };
        }

        public static CalibrationChargeStateDto Wrap(ISingleChargeData chargeData)
        {
            return new CalibrationChargeStateDto
            {
                Charge = chargeData.Charge,
                Slope = chargeData.Mean,
                StandardDeviation = chargeData.StandardDeviation
            };
        }

        #region Properties

        [PrimaryKey, AutoIncrement] public int Id { get; set; }
        public int Charge { get; set; }
        public double Slope { get; set; }
        public double StandardDeviation { get; set; }

        #endregion
    }
}
