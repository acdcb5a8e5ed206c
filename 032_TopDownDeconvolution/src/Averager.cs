/*
 * Picks an averaging strategy by data kind. Profile scans, whether read from a file by scan index
 * or passed in directly, go to a new LinedUpDataAverager built with the stored trimming size.
 * Centroid scans go to a new NonLinedUpDataAverager. No averager instance is reused between calls.
 */
using System.Collections.Generic;
using System.Linq;
using TopDown.InstrumentData;

namespace TopDown.Deconvolution
{
    public class Averager : IAverager
    {
        private readonly int _trimmingSize;

        public Averager(int trimmingSize = 1)
        {
            _trimmingSize = trimmingSize;
        }

        public IProfileSpectrum AverageProfile(IInstrumentDataFileReader fileReader, IEnumerable<int> scanIndexes)
        {
            var averager = new LinedUpDataAverager(_trimmingSize);
            return averager.Average(fileReader, scanIndexes);
        }

        public IProfileSpectrum Average(params IProfileSpectrum[] scanData)
        {
            // The cast makes the call bind to the IList overload; passing the array uncast would
            // pick this params overload again and recurse without end.
            return Average((IList<IProfileSpectrum>)scanData);
        }

        public IProfileSpectrum Average(IList<IProfileSpectrum> scanData)
        {
            return new LinedUpDataAverager(_trimmingSize).Average(scanData);
        }

        public ICentroidSpectrum AverageCentroid(IInstrumentDataFileReader fileReader, IEnumerable<int> scanIndexes)
        {
            return new NonLinedUpDataAverager().Average(fileReader, scanIndexes);
        }

        public ICentroidSpectrum Average(params ICentroidSpectrum[] scanData)
        {
            return Average((IList<ICentroidSpectrum>)scanData);
        }

        public ICentroidSpectrum Average(IList<ICentroidSpectrum> scanData)
        {
            return new NonLinedUpDataAverager().Average(scanData);
        }
    }
}
