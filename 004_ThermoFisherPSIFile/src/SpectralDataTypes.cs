namespace ThermoFisher.PSIFile
{
    /// <summary>
    /// Specifies the spectral data types to export
    /// </summary>
    public enum SpectralDataTypes
    {
        /// <summary>
        /// Specifies that MS spectral data should be exported
        /// </summary>
        MsSpectralData,
        /// <summary>
        /// Specifies that PDA spectral data should be exported
        /// </summary>
        PDASpectralData,
        /// <summary>
        /// Specifies that UV spectral data should be exported
        /// </summary>
        UVSpectralData,
        /// <summary>
        /// Specifies that analog spectral data should be exported
        /// </summary>
        AnalogSpectralData,
        /// <summary>
        /// Specifies that all spectral data should be exported
        /// </summary>
        AllSpectralData
    }
}
