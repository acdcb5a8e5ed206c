namespace TopDown.InstrumentData
{
    /// <summary>
    /// Values are fixed numbers, so reordering members does not change stored or compared values.
    /// </summary>
    public enum InstrumentDataType
    {
        /// <summary>
        /// No evidey that nozzle-skimmer was applied and the presence of precursor spectra needed for deconvolution
        /// </summary>
        DataDependant = 0,

        /// <summary>
        /// High energy and no clear evidence of precursor spectra
        /// Bottom-up instruments have the capability of nozzle-skimmer dissociation of the peptides
        /// </summary>
        NozzleSkimmer = 1,

        /// <summary>
        /// Only precursors are resulting in proper deconvolution alternative for instruments on which fragmentation
        /// of the precursor and an alternative (e.g. ETD using a trap) is intended.
        /// </summary>
        PrecursorOnly = 2,

        /// <summary>
        /// The older names the crawlers use for nozzle-skimmer data (precursor and fragment scans
        /// from the same source).
        /// </summary>
        SiriusSquaredNozzleSkimmer = NozzleSkimmer,
        BothDataSources = NozzleSkimmer,
    }
}
