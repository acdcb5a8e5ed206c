namespace TopDown.InstrumentData
{
    /// <summary>
    /// Whether a spectrum holds precursors or fragments (its value is the MS level)
    /// </summary>
    public enum SpectrumType
    {
        Precursor = 1,
        Fragmentation = 2
    }
}
