using System.Collections.Generic;

namespace TopDown.InstrumentData
{
    /// <summary>
    /// A neutral mass observed in a spectrum, with its intensity and score
    /// </summary>
    public class NeutralMass : INeutralMassSummary
    {
        public NeutralMass()
        {
        }

        public NeutralMass(double mass, double intensity, int id = 0)
        {
            Id = id;
            Mass = mass;
            MonoisotopicMass = mass;
            Intensity = intensity;
        }

        public NeutralMass(int id, double monoisotopicMass, double averageMass, double intensity)
        {
            Id = id;
            Mass = monoisotopicMass;
            MonoisotopicMass = monoisotopicMass;
            AverageMass = averageMass;
            Intensity = intensity;
        }

        public virtual int Id { get; set; }

        /// <summary>
        /// The mass, of the type <see cref="MassType"/> says
        /// </summary>
        public virtual double Mass { get; set; }

        public virtual double MonoisotopicMass { get; set; }

        public virtual double AverageMass { get; set; }

        public virtual double Intensity { get; set; }

        public virtual double Score { get; set; }

        public virtual MassType MassType { get; set; }

        public virtual ProcessingRun ProcessingRun { get; set; }

        /// <summary>
        /// The averaged scan the mass was found in
        /// </summary>
        public virtual int AveragedScanId { get; set; }

        /// <summary>
        /// The charge states the mass was seen at
        /// </summary>
        public virtual ICollection<ChargeStateObservation> ChargeStateObservations { get; set; } = new List<ChargeStateObservation>();

        /// <summary>
        /// Records that the mass was seen in the spectrum (charge, m/z and intensity are filled in by the caller)
        /// </summary>
        public virtual ChargeStateObservation CreateAndAddChargeStateObservation(ISpectrumSummary spectrum)
        {
            var observation = new ChargeStateObservation(this, spectrum);
            ChargeStateObservations.Add(observation);
            return observation;
        }

        /// <summary>
        /// A copy with Id 0, so it counts as not yet stored; the charge state list is shared.
        /// </summary>
        public virtual INeutralMassSummary Clone()
        {
            var clone = (NeutralMass)MemberwiseClone();
            clone.Id = 0;
            return clone;
        }

        public override string ToString()
        {
            return $"{Mass:F4} Da ({MassType}), intensity {Intensity:G4}";
        }
    }
}
