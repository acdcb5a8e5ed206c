namespace ThermoFisher.PSIFile
{
    /// <summary>
    /// Specifies the input/output types for conversions
    /// </summary>
    public enum ConversionTypes
    {
        /// <summary>
        /// Indicates that the input/output type is unknown
        /// </summary>
        NoConversionType,
        /// <summary>
        /// Converts a DTA file to an SRF file
        /// </summary>
        DtaToSrfConversion,
        /// <summary>
        /// Converts a DTA file to an MzML file
        /// </summary>
        DtaToMzmlConversion,
        /// <summary>
        /// Converts a RAW file to an MGF file
        /// </summary>
        RawToMgfConversion,
        /// <summary>
        /// Converts a RAW file to an MzML file
        /// </summary>
        RawToMzmlConversion,
        /// <summary>
        /// Converts an SRF file to an MzML file
        /// </summary>
        SrfToMzmlConversion,
        /// <summary>
        /// Converts an MzML file to a DTA file(s)
        /// </summary>
        MzmlToDtaConversion,
        /// <summary>
        /// Converts an MzML file to a RAW file
        /// </summary>
        MzmlToRawConversion,
        /// <summary>
        /// Converts an MzML file to an SRF file
        /// </summary>
        MzmlToSrfConversion,
        /// <summary>
        /// Copies the SRF file to a new location
        /// </summary>
        CopySrfConversion,
        /// <summary>
        /// Creates a new Sequest.param parameters file containing the
        /// user modifications
        /// </summary>
        CopyParametersFile,
        /// <summary>
        /// Converts a folder containing DTA and OUT files to an MzML file
        /// </summary>
        RawFolderToMzmlConversion,
        /// <summary>
        /// Copies the RAW file to a new location
        /// </summary>
        CopyRawFile,
        /// <summary>
        /// Copies all RAW files in a folder to a new location
        /// </summary>
        CopyAllRawFiles,
        /// <summary>
        /// Converts an SRF file to DTA and OUT files
        /// </summary>
        SrfToDtaAndOut,
    }
}
