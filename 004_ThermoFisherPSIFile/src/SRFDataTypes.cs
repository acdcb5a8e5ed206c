namespace ThermoFisher.PSIFile
{
    /// <summary>
    /// Enumeration specifies which Sequest search type was used to create
    /// the SRF file.
    /// </summary>
    public enum SRFDataTypes
    {
        /// <summary>
        /// Specifies that the DTA search type was used
        /// </summary>
        DtaSrfData = 0,
        /// <summary>
        /// Specifies that the Sequest search type was used
        /// </summary>
        OutSrfData = 1,
        /// <summary>
        /// Specifies that a combination of search types were used
        /// </summary>
        AllSrfData = 2
    }
}
