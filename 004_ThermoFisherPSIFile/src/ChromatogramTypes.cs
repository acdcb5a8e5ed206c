namespace ThermoFisher.PSIFile
{
    /// <summary>
    /// Specifies the Chromatogram types to export
    /// </summary>
    public enum ChromatogramTypes
    {
        /// <summary>
        /// Specifies that no Chromatogram is exported
        /// </summary>
        NoChromatogram,

        /// <summary>
        /// Specifies that the total ion Chromatogram is exported
        /// </summary>
        TicChromatogram,

        /// <summary>
        /// Specifies that the base peak Chromatogram is exported
        /// </summary>
        BasePeakChromatogram
    }
}
