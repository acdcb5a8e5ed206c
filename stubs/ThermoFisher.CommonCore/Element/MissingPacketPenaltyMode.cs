// Stand-in for the instrument vendor's data SDK (element and isotope-simulation types), written from
// the callers in ThermoFisher.CommonCore.Element; not the vendor's code.
namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>
    /// The distance charged for a theoretical isotope peak that has no measured partner.
    /// </summary>
    public enum MissingPacketPenaltyMode
    {
        PenaltyEqualToSpectralDistance,
        PenaltyFor1Sigma,
        PenaltyFor2Sigma,
        PenaltyFor4Sigma,
        PenaltyForSignalToNoise,
        IonOscillationSquaredErrorIfPointsMissing,
        PenaltyIonStatistic
    }
}
