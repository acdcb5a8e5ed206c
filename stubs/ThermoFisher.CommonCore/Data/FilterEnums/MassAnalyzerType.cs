// Stand-in for the instrument vendor's CommonCore data SDK (scan filter enums).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ThermoFisher.CommonCore.Data.FilterEnums
{
    /// <summary>Mass analyzer (first word of the filter text).</summary>
    public enum MassAnalyzerType
    {
        MassAnalyzerITMS = 0,
        MassAnalyzerTQMS = 1,
        MassAnalyzerSQMS = 2,
        MassAnalyzerTOFMS = 3,
        MassAnalyzerFTMS = 4,
        MassAnalyzerSector = 5,
        Any = 6,
        MassAnalyzerASTMS = 7,
    }
}
