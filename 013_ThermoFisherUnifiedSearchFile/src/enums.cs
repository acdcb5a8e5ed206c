/*
 * Option sets for comparison depth, data resolution, mass units and type, file open mode and
 * search data kind.
 */
namespace ThermoFisher.UnifiedSearchFile
{
    public enum CompareInformation
    {
        AllInformation = 0,
        /// <summary>
        /// Any level other than AllInformation makes OutHeader skip search time, computer and
        /// date/time.
        /// </summary>
        ExcludeDateTimeComputerInformation
    }

    public enum DataResolution
    {
        LowResolution = 0,
        HighResolution,
        MixedResolution
    }

    public enum MassMode
    {
        AMU = 0,
        MMU,
        PPM,
    }

    public enum MassType
    {
        Average = 0,
        Monoisotopic = 1
    }


    public enum SRFFileMode
    {
        NoFileMode = 0,
        ReadFileMode,
        WriteFileMode,
        AppendFileMode
    }

    public enum SRFSearchDataType
    {
        NoSearchData = 0,
        SequestData,
        EquestData,
        SequestEquestData
    }
}
