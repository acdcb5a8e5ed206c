/*
 * Records an ion that failed a filter, tagged with the event that rejected it. The copying
 * constructor leaves IsMultiIonProduct, InverseInjectionTimeSeconds and
 * FrequencyCorrectionMzDistance at false, 0 and null. Every property has a setter, and
 * ThresholdAggregator overwrites RejectionEvent when recording a passed-in instance.
 */
namespace TopDown.Cadmium
{
    public class RejectedIon : ISingleIon
    {

        /// <summary>
        /// Leaves every property at its default, for callers that fill them through setters.
        /// </summary>
        public RejectedIon() { }

        public RejectedIon(ISingleIon parentIon, ThresholdEvent rejectionEvent)
        {
            StoriGroupId = parentIon.StoriGroupId;
            ScanNumber = parentIon.ScanNumber;
            IonNumber = parentIon.IonNumber;
            Mz = parentIon.Mz;
            Slope = parentIon.Slope;
            TimeOfBirth = parentIon.TimeOfBirth;
            TimeOfDeath = parentIon.TimeOfDeath;
            RSquared = parentIon.RSquared;
            RejectionEvent = rejectionEvent;
        }

        public int StoriGroupId { get; set; }

        public int ScanNumber { get; set; }

        public int IonNumber { get; set; }

        public double Slope { get; set; }

        public double? TimeOfBirth { get; set; }

        public double? TimeOfDeath { get; set; }

        public double? RSquared { get; set; }

        public double Mz { get; set; }

        public ThresholdEvent RejectionEvent { get; set; }
        public bool IsMultiIonProduct { get; set; }
        public double InverseInjectionTimeSeconds { get; set; }
        public double? FrequencyCorrectionMzDistance { get; set; }
    }
}
