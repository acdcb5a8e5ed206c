/*
 * Two enums: how an instrument data file was acquired, and which detection type produced it.
 */
namespace TopDown.Interfaces
{
    public enum InstrumentDataType
    {
        DataDependant,
        NozzleSkimmer,
        PrecursorOnly
    }
    public enum DetectionType
    {
        Unknown,
        FourierTransform,
        TimeOfFlight,
        IonTrap
    }
}
