namespace ThermoFisher.PSIFile
{
    /// <summary>
    /// Specifies which XML format types will be exported
    /// </summary>
    public enum XMLFormatTypes
    {
        /// <summary>
        /// Specifies that there is no format
        /// </summary>
        NoFormat,
        /// <summary>
        /// Specifies the mzML format
        /// </summary>
        mzMLFormat
    }
}
