// Stand-in for the instrument vendor's CommonCore data SDK (raw-file reader).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;
using ThermoFisher.CommonCore.Data.Business;

namespace ThermoFisher.CommonCore.Data.Interfaces
{
    /// <summary>Raw-file access with scan events, MS selection and averaging / background subtraction.</summary>
    public interface IRawDataPlus : IRawData
    {
        void SelectMsData();
        IScanEvents ScanEvents { get; }
        IList<IScanEvent> GetScanEvents(int firstScanNumber, int lastScanNumber);

        /// <summary>10 ppm, with the run header's filter mass precision.</summary>
        MassOptions DefaultMassOptions();
        Scan AverageScans(List<int> scanNumbers, MassOptions options, FtAverageOptions ftOptions, bool alwaysMergeSegments = false);
        Scan AverageScansInTimeRange(double startTime, double endTime, IScanFilter filter, MassOptions options, FtAverageOptions ftOptions);
        Scan AverageAndSubtractScans(List<int> foregroundScans, List<int> backgroundScans, MassOptions options, FtAverageOptions ftOptions);
        Scan AverageAndSubtractScans(IRangeAccess foregroundTimeRange, IList<Range> backgroundTimeRanges, IScanFilter filter, MassOptions options, FtAverageOptions ftOptions);
        Scan AverageAndSubtractScans(IRangeAccess foregroundTimeRange, IList<Range> backgroundTimeRanges, string filter, MassOptions options, FtAverageOptions ftOptions);
        Scan AverageAndSubtractScansForCompound(IRangeAccess foregroundTimeRange, IList<Range> backgroundTimeRanges, string compound, MassOptions options, FtAverageOptions ftOptions);
    }
}
