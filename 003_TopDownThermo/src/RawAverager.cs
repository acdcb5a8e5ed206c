using TopDown.MassSpectrometry;
using TopDown.Tools;
using ThermoFisher.CommonCore.Data;
using ThermoFisher.CommonCore.Data.Business;
using ThermoFisher.CommonCore.Data.Interfaces;
using ThermoFisher.CommonCore.RawFileReader;
using ThermoFisher.CommonCore.BackgroundSubtraction;

// IMPORTANT NOTE: If somehow the type ThermoFisher.CommonCore.Data.Business.Range is unclear (as we might expect this to be a common namespace within ThermoFisher)
// there is resolution conflict between this and the TopDown Range (via one of the scanInfo base type or Interface), so it is definiately recomended explicitely for mass ranges
// Range<double>. And always use our new Range<T> type vs the old non-generic version for clarity.

namespace TopDown.Thermo
{
    public partial class RawFileReader
    {
        /// <summary>
        /// Wraps the raw file's own scan averager, created again for each averaging call.
        /// </summary>
        private class RawAverager
        {
            private readonly IScanAveragePlus _averager;

            internal RawAverager(IRawDataPlus rawFile)
            {
                _averager = ScanAveragerPlus.FromFile(rawFile);
            }

            public async Task<ICentroidSpectrum> AverageCentroid(IEnumerable<int> scanIndexes)
            {
                // The indexes are materialized first so that a lazy sequence is enumerated once,
                // on the caller's thread.
                var scanIndexesCache = scanIndexes.ToList();
                // Uses the default averaging options with a null option set and false as the third
                // argument.
                var scan = await Task.Run(() => _averager.AverageScans(scanIndexesCache, null, false));
                // A null result or a scan without a centroid stream throws.
                if (scan?.HasCentroidStream == true)
                {
                    return new RawCentroidData(scan.CentroidScan, scan.ScanStatistics, scan.GenerateNoiseTable());
                }
                else
                {
                    throw new TopDownException("Could not access centroid stream.");
                }
            }

            public async Task<IProfileSpectrum> AverageProfile(IEnumerable<int> scanIndexes)
            {
                var scanIndexesCache = scanIndexes.ToList();
                var scan = await Task.Run(() => _averager.AverageScans(scanIndexesCache, null, false));

                if (scan != null)
                {
                    return new RawProfileData(scan.SegmentedScan, scan.ScanStatistics, scan.GenerateNoiseTable());
                }
                else
                {
                    throw new TopDownException("Could not access Raw Scan");
                }
            }
        }
    }
}
