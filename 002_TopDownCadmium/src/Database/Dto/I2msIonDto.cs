/*
 * Row form of a charge-assigned ion, stored in the Ion table. Wrap copies every interface value
 * except the intensities, and Id is left for SQLite to assign on insert. MzIntensity and
 * MassIntensity are marked Ignore, so they have no column. They stay 0 on both wrapped and loaded
 * rows.
 */
using SQLite;
using TopDown.Cadmium.ChargeAssignment;
using TopDown.Cadmium.IO;
using TopDown.Tools;

namespace TopDown.Cadmium.Database.Dto
{
    [Table("Ion")]
    class I2msIonDto : IChargeAssignedIon
    {
        public static I2msIonDto Wrap(IChargeAssignedIon ion)
        {
            return new I2msIonDto
            {
                ScanNumber = ion.ScanNumber,
                IonNumber = ion.IonNumber,
                Mz = ion.Mz,
                Slope = ion.Slope,
                InverseInjectionTimeSeconds = ion.InverseInjectionTimeSeconds,
                RSquared = ion.RSquared,
                TimeOfBirth = ion.TimeOfBirth,
                TimeOfDeath = ion.TimeOfDeath,
                Charge = ion.Charge,
                ChargeScore = ion.ChargeScore,
                StoriGroupId = ion.StoriGroupId,
                IsMultiIonProduct = ion.IsMultiIonProduct,
                FrequencyCorrectionMzDistance = ion.FrequencyCorrectionMzDistance
            };
        }

        #region Properties

        [PrimaryKey, AutoIncrement] public int Id { get; set; }
        /// <summary>
        /// Indexed so rows can be found by group without a full table scan.
        /// </summary>
        [Indexed] public int StoriGroupId { get; set; }
        public int ScanNumber { get; set; }
        public int IonNumber { get; set; }
        /// <summary>
        /// Mz and Charge carry the same index name, MassIndex, grouping them under one index.
        /// </summary>
        [MultipleIndexed(Name = "MassIndex")] public double Mz { get; set; }
        public double Slope { get; set; }
        [Ignore] public double MzIntensity { get; set; }
        [Ignore] public double MassIntensity { get; set; }
        public double InverseInjectionTimeSeconds { get; set; }
        /// <summary>
        /// Nullable, so ions without a fit or a lifetime store NULL rather than 0.
        /// </summary>
        public double? RSquared { get; set; }
        public double? TimeOfBirth { get; set; }
        public double? TimeOfDeath { get; set; }
        [MultipleIndexed(Name = "MassIndex")] public int Charge { get; set; }
        public double ChargeScore { get; set; }
        public bool IsMultiIonProduct { get; set; }
        public double? FrequencyCorrectionMzDistance { get; set; }

        #endregion
    }
}
