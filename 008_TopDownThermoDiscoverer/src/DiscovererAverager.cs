/*
 * Implements IAverager by handing off the work. Profile scans, whether read through a file reader
 * or passed in memory, go to LinedUpDataAverager with the constructor's trimming size. Centroid
 * scans read through a file reader go to DiscovererNonLinedUpDataAverager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TopDown.Deconvolution;
using TopDown.InstrumentData;
using TopDown.Tools;

namespace TopDown.Thermo.Discoverer
{
    public class DiscovererAverager : IAverager
    {
        private readonly int _trimmingSize;

        /// <summary>
        /// The trimming size defaults to 1, and each profile call creates a new LinedUpDataAverager
        /// with it.
        /// </summary>
        public DiscovererAverager(int trimmingSize = 1)
        {
            _trimmingSize = trimmingSize;
        }

        public IProfileSpectrum AverageProfile(IInstrumentDataFileReader fileReader, IEnumerable<int> scanIndexes)
        {
            IProfileSpectrum average = new LinedUpDataAverager(_trimmingSize).Average(fileReader, scanIndexes);
            // The result is rebuilt as a ProfileSpectrum from its m/z, intensity and sampled
            // noise.
            return new ProfileSpectrum(average.GetMz(), average.GetIntensity(), average.SampledNoise);
        }

        public IProfileSpectrum Average(params IProfileSpectrum[] scanData)
        {
            // Arrays implement IList<T>, so each params overload casts its array and forwards it.
            return Average((IList<IProfileSpectrum>)scanData);
        }

        public IProfileSpectrum Average(IList<IProfileSpectrum> scanData)
        {
            return new LinedUpDataAverager(_trimmingSize).Average(scanData.ToList());
        }

        public ICentroidSpectrum AverageCentroid(IInstrumentDataFileReader fileReader, IEnumerable<int> scanIndexes)
        {
            return new DiscovererNonLinedUpDataAverager().Average(fileReader, scanIndexes);
        }

        public ICentroidSpectrum Average(params ICentroidSpectrum[] scanData)
        {
            return Average((IList<ICentroidSpectrum>)scanData);
        }

        public ICentroidSpectrum Average(IList<ICentroidSpectrum> scanData)
        {
            // Centroid spectra held in memory cannot be averaged; only AverageCentroid with a file
            // reader works.
            throw new Exception("Not supported centriod averaging.");
        }
    }
}
