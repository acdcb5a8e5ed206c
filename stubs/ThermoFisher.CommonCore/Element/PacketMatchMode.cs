// Stand-in for the instrument vendor's data SDK (element and isotope-simulation types), written from
// the callers in ThermoFisher.CommonCore.Element; not the vendor's code.
namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>
    /// How a theoretical isotope peak relates to the measured peaks.
    /// </summary>
    public enum PacketMatchMode
    {
        Unmatched,
        Matched,
        MatchingIonStatistic,
        MatchingButIntensityError,
        MatchNoisePolicy,
        NotMatchingNoisePolicy,
        OutOfRangeLowMass,
        OutOfRangeError,
        OutOfRangeErrorNotCounted
    }
}
