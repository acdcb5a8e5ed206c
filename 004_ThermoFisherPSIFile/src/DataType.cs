namespace ThermoFisher.PSIFile
{
    /// <summary>
    /// Meta-data identifying how to interpret binary data
    /// </summary>
    internal enum DataType
    {
        /// <summary>
        /// Indicates that there is no data type
        /// </summary>
        NoData = 0,
        /// <summary>
        /// The M/Z data type
        /// </summary>
        MassData = 1,
        /// <summary>
        /// The intensity data type
        /// </summary>
        IntensityData = 2,
        /// <summary>
        /// The resolution data type
        /// </summary>
        ResolutionData = 3,
        /// <summary>
        /// The noise data type
        /// </summary>
        NoiseData = 4,
        /// <summary>
        /// The charge data type
        /// </summary>
        ChargeData = 5
    }
}
