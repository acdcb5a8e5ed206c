namespace ThermoFisher.PSIFile
{
    /// <summary>
    /// Specifies which scan types (event types) to export
    /// </summary>
    public enum ExportScanTypes
    {
        /// <summary>
        /// Specifies that all scan types should be exported
        /// </summary>
        AllScans,
        /// <summary>
        /// Specifies that only MS scans should be exported
        /// </summary>
        MsScans,
        /// <summary>
        /// Specifies that only MS/MS scans should be exported
        /// </summary>
        MsnScans
    }
}
