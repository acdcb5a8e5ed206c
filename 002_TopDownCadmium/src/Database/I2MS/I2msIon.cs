/*
 * Holds one ion's fit values and charge assignment as a flat record implementing
 * IChargeAssignedIon. The loader's CreateI2msIon builds one from any ISingleIon and stages it
 * until it is written to the database. Every value except the two intensities is a settable
 * property, and the full constructor fills them all.
 */
using TopDown.Cadmium.ChargeAssignment;

namespace TopDown.Cadmium.Database.I2MS
{
    public class I2msIon :  IChargeAssignedIon
    { 
        public I2msIon() { }
        public I2msIon(int storiGroupId, int scanNumber, int ionNumber, double mz, double slope, double rSquared,
            double timeOfBirth, double timeOfDeath, int charge, double chargeScore, bool isMultiIonProduct, double inverseInjectionTimeSeconds,
            double? frequencyCorrectionMzDistance = null)
        {
            StoriGroupId = storiGroupId;
            ScanNumber = scanNumber;
            IonNumber = ionNumber;
            Mz = mz;
            Slope = slope;
            RSquared = rSquared;
            TimeOfBirth = timeOfBirth;
            TimeOfDeath = timeOfDeath;
            Charge = charge;
            ChargeScore = chargeScore;
            IsMultiIonProduct = isMultiIonProduct;
            InverseInjectionTimeSeconds = inverseInjectionTimeSeconds;
            FrequencyCorrectionMzDistance = frequencyCorrectionMzDistance;
        }

        public int StoriGroupId { get; set; }
        public int ScanNumber { get; set; }
        public int IonNumber { get; set; }
        public double Mz { get; set; }
        public double Slope { get; set; }
        /// <summary>
        /// Both intensities are the constant 1 rather than stored values, so every ion of this type
        /// weighs the same wherever these properties are read.
        /// </summary>
        public double MzIntensity => 1;
        public double MassIntensity => 1;
        public double InverseInjectionTimeSeconds { get; set; }
        public double? FrequencyCorrectionMzDistance { get; set; }

        /// <summary>
        /// These three are nullable, but the full constructor always passes non-null doubles, so
        /// only the empty constructor or a later set leaves them null.
        /// </summary>
        public double? RSquared { get; set; }
        public double? TimeOfBirth { get; set; }
        public double? TimeOfDeath { get; set; }
        public int Charge { get; set; }
        public double ChargeScore { get; set; }
        public bool IsMultiIonProduct { get; set; }
    }
}
