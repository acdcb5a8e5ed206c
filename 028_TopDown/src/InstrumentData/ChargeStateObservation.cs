namespace TopDown.InstrumentData
{
    /// <summary>
    /// One charge state at which a neutral mass was seen in a spectrum
    /// </summary>
    public class ChargeStateObservation
    {
        public ChargeStateObservation(NeutralMass neutralMass, ISpectrumSummary spectrum)
        {
            NeutralMass = neutralMass;
            Spectrum = spectrum;
            MassType = neutralMass.MassType;
        }

        public int Id { get; set; }

        public NeutralMass NeutralMass { get; }

        public ISpectrumSummary Spectrum { get; }

        public double Mz { get; set; }

        public double MzError { get; set; }

        public int Charge { get; set; }

        public double Intensity { get; set; }

        public double Score { get; set; }

        public MassType MassType { get; set; }
    }
}
