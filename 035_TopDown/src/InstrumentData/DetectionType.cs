namespace TopDown.InstrumentData
{
    /// <summary>
    /// Unknown is the first value, so it is the default for an unset field.
    /// </summary>
    public enum DetectionType
    {
        Unknown,
        FourierTransform,
        TimeOfFlight,
        IonTrap
    }
}
