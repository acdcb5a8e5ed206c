/*
 * Links a neutral mass to the spectrum it was seen in at one charge. The empty constructor lets an
 * instance be filled through its setters instead.
 */
namespace TopDown.InstrumentData
{
    /// <summary>
    /// One charge state at which a neutral mass was seen in a spectrum
    /// </summary>
    public class ChargeStateObservation
    {
        public ChargeStateObservation()
        {
        }

        public ChargeStateObservation(NeutralMass neutralMass, ISpectrumSummary spectrum)
        {
            NeutralMass = neutralMass;
            Spectrum = spectrum;
            // MassType is copied once. A later change to the mass's MassType is not followed, and
            // a null neutralMass throws here.
            MassType = neutralMass.MassType;
        }

        public virtual int Id { get; set; }

        public virtual NeutralMass NeutralMass { get; set; }

        public virtual ISpectrumSummary Spectrum { get; set; }

        public virtual int Charge { get; set; }

        public virtual double Mz { get; set; }

        public virtual double MzError { get; set; }

        public virtual double Intensity { get; set; }

        public virtual double Score { get; set; }

        public virtual MassType MassType { get; set; }
    }
}
