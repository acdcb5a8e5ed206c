// Stand-in for the instrument vendor's CommonCore data SDK (raw-file data).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ThermoFisher.CommonCore.Data.Interfaces
{
    /// <summary>Chromatogram traces: per trace, the times, scan numbers and intensities.</summary>
    public interface IChromatogramData
    {
        int Length { get; }
        double[][] PositionsArray { get; }
        int[][] ScanNumbersArray { get; }
        double[][] IntensitiesArray { get; }
    }
}
