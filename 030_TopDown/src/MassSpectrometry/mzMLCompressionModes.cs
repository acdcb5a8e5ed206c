namespace TopDown.MassSpectrometry
{
    /// <summary>
    /// Compression chosen when writing spectrum arrays the mzML way: none, zlib (gzip), MS-Numpress
    /// (linear for m/z, slof for intensity), or MS-Numpress followed by zlib.
    /// </summary>
    public enum mzMLCompressionModes
    {
        Not,
        Gzip,
        MsNumpress,
        MsNumpressZlib
    }
}
