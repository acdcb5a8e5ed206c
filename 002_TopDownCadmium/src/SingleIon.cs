/*
 * An ISingleIon implementation, built either by copying another ion's values or from explicit
 * arguments.
 */
namespace TopDown.Cadmium
{
    public class SingleIon : ISingleIon
    {
        /// <summary>
        /// Copies every value this class exposes, including the three that RejectedIon's copying
        /// constructor leaves at defaults.
        /// </summary>
        public SingleIon(ISingleIon orginalIon)
        {
            StoriGroupId = orginalIon.StoriGroupId;
            ScanNumber = orginalIon.ScanNumber;
            IonNumber = orginalIon.IonNumber;
            Mz = orginalIon.Mz;
            Slope = orginalIon.Slope;
            TimeOfBirth = orginalIon.TimeOfBirth;
            TimeOfDeath = orginalIon.TimeOfDeath;
            RSquared = orginalIon.RSquared;
            IsMultiIonProduct = orginalIon.IsMultiIonProduct;
            InverseInjectionTimeSeconds = orginalIon.InverseInjectionTimeSeconds;
            FrequencyCorrectionMzDistance = orginalIon.FrequencyCorrectionMzDistance;
        }
        /// <summary>
        /// Omitted arguments give null for RSquared, TimeOfBirth, TimeOfDeath and
        /// FrequencyCorrectionMzDistance, false for IsMultiIonProduct, and 1 for
        /// InverseInjectionTimeSeconds, which is where inverseInjectionTime is stored.
        /// </summary>
        public SingleIon(int storiGroupId, int scanNumber, int ionNumber, double mz, double slope, double? rSquared = null, double? timeOfBirth = null, double? timeOfDeath = null, bool isMultiIonProduct = false, double inverseInjectionTime = 1, double? frequencyCorrectionMzDistance = null)
        {
            StoriGroupId = storiGroupId;
            ScanNumber = scanNumber;
            IonNumber = ionNumber;
            Mz = mz;
            Slope = slope;
            TimeOfBirth = timeOfBirth;
            TimeOfDeath = timeOfDeath;
            RSquared = rSquared;
            IsMultiIonProduct = isMultiIonProduct;
            InverseInjectionTimeSeconds = inverseInjectionTime;
            FrequencyCorrectionMzDistance = frequencyCorrectionMzDistance;
        }

        public int StoriGroupId { get; }
        public int ScanNumber { get; }

        public int IonNumber { get; }

        public double Mz { get; }

        public double Slope { get; }

        public double? TimeOfBirth { get; }

        public double? TimeOfDeath { get; }

        /// <summary>
        /// This and IsMultiIonProduct are the only values that can change after construction.
        /// </summary>
        public double? RSquared { get; set; }
        public bool IsMultiIonProduct { get; set; }
        public double InverseInjectionTimeSeconds { get; }
        public double? FrequencyCorrectionMzDistance { get; }
    }
}
