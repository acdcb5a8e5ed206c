/*
 * Holds the four counts for one scan in one group. The loader fills them in stages: Total from the
 * unfiltered peak count, Preprocessed from the filtered peak count, Processed from the counted
 * single ions, and ChargeAssigned from the ions with a nonzero charge.
 */
namespace TopDown.Cadmium.Database.I2MS
{
    public class ScanIonCount : IScanIonCount
    {
        public ScanIonCount() { }
        public ScanIonCount(int storiGroupId, int scanNumber, int total, int preprocessed, int processed, int chargeAssigned)
        {
            StoriGroupId = storiGroupId;
            ScanNumber = scanNumber;
            Total = total;
            Preprocessed = preprocessed;
            Processed = processed;
            ChargeAssigned = chargeAssigned;
        }

        public int StoriGroupId { get; set; }
        public int ScanNumber { get; set; }
        public int Total { get; set; }
        public int Preprocessed { get; set; }
        public int Processed { get; set; }
        public int ChargeAssigned { get; set; }
    }
}
