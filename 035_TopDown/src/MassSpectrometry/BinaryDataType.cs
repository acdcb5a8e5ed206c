namespace TopDown.MassSpectrometry
{
    /// <summary>
    /// Numeric type of the values packed in a binary data array: 4- or 8-byte floating point.
    /// </summary>
    public enum BinaryDataType
    {
        Float32,
        Float64
    }
}
