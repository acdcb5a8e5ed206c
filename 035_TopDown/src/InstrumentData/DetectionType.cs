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
        IonTrap,

        /// <summary>
        /// The older names the crawler uses: None matches no scan (nothing to ignore), Low and
        /// LowRes are the ion trap, OrbiOrFtms the Fourier-transform analyzers.
        /// </summary>
        None = -1,
        Low = IonTrap,
        LowRes = IonTrap,
        OrbiOrFtms = FourierTransform
    }
}
