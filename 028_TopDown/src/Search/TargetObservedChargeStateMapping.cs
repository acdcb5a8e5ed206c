using TopDown.InstrumentData;

namespace TopDown
{
    /// <summary>
    /// Ties a spectrum of a target to a neutral mass seen in it; the mass is null for a spectrum
    /// that gave none yet.
    /// </summary>
    public class TargetObservedChargeStateMapping
    {
        public TargetObservedChargeStateMapping(ISpectrumSummary spectrum, INeutralMassSummary neutralMass)
        {
            Spectrum = spectrum;
            NeutralMass = neutralMass;
        }

        public ISpectrumSummary Spectrum { get; private set; }

        public INeutralMassSummary NeutralMass { get; private set; }
    }
}
