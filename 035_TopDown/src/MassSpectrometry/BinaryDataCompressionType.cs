namespace TopDown.MassSpectrometry
{
    /// <summary>
    /// How the bytes of a binary data array are packed: plain, zlib-deflated, one of the three
    /// MS-Numpress codecs, or a Numpress codec followed by zlib.
    /// </summary>
    public enum BinaryDataCompressionType
    {
        NoCompression,
        Zlib,
        NumpressLinear,
        NumpressPic,
        NumpressSlof,
        ZlibNumpressLinear,
        ZlibNumpressPic,
        ZlibNumpressSlof
    }
}
