namespace TopDown.InstrumentData
{
    /// <summary>
    /// How the bytes of a stored spectrum data array are compressed
    /// </summary>
    public enum Compression
    {
        None = 0,
        Zlib = 1
    }
}
