// Stand-in for the instrument vendor's CommonCore data SDK (scan averaging).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;
using ThermoFisher.CommonCore.Data.Business;

namespace ThermoFisher.CommonCore.BackgroundSubtraction
{
    /// <summary>Averages scans of one raw file.</summary>
    public interface IScanAveragePlus
    {
        /// <summary>The mean of the scans; options null = the file's default mass options.</summary>
        Scan AverageScans(List<int> scanNumbers, MassOptions options, bool alwaysMergeSegments);
    }
}
