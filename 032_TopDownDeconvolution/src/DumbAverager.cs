/*
 * Satisfies IAverager without combining anything. File reads return the scan at the lowest
 * requested index, and in-memory calls return the first spectrum given. An empty index list makes
 * Min throw, and an empty spectrum list throws on the first-element access.
 */
using System.Collections.Generic;
using System.Linq;
using TopDown.InstrumentData;

namespace TopDown.Deconvolution
{
    public class DumbAverager : IAverager
    {
        public IProfileSpectrum AverageProfile(IInstrumentDataFileReader fileReader, IEnumerable<int> scanIndexes)
        {
            // Only one scan is read even when several indexes are passed.
            return fileReader.GetProfileScanData(scanIndexes.Min());
        }

        public IProfileSpectrum Average(params IProfileSpectrum[] scanData)
        {
            return scanData[0];
        }

        public IProfileSpectrum Average(IList<IProfileSpectrum> scanData)
        {
            return scanData[0];
        }

        public ICentroidSpectrum AverageCentroid(IInstrumentDataFileReader fileReader, IEnumerable<int> scanIndexes)
        {
            return fileReader.GetCentroidScanData(scanIndexes.Min());
        }

        public ICentroidSpectrum Average(params ICentroidSpectrum[] scanData)
        {
            return scanData[0];
        }

        public ICentroidSpectrum Average(IList<ICentroidSpectrum> scanData)
        {
            return scanData[0];
        }
    }
}
