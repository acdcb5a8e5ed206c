/*
 * Averages profile spectra that share an m/z axis onto one common grid. The grid spacing follows a
 * power-law model fitted from one input spectrum. Each spectrum is linearly interpolated at every
 * grid point, the positive values are summed, and the sum is divided by the number of spectra.
 * Noise is averaged only when every input has sampled noise. The result is then trimmed so that
 * long zero stretches shrink to at most _trimmingSize zero points on each side of every non-zero
 * region.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TopDown.Tools;

namespace TopDown.Deconvolution
{
    public class LinedUpDataAverager
    {
        /// <summary>
        /// Number of zero-intensity points kept before and after each non-zero region when
        /// trimming.
        /// </summary>
        private readonly int _trimmingSize;

        public LinedUpDataAverager(int trimmingSize = 1)
        {
            _trimmingSize = trimmingSize;
        }

        public IProfileSpectrum Average(InstrumentData.IInstrumentDataFileReader fileReader, IEnumerable<int> scanIndexes)
        {
            return Average(scanIndexes.Select(fileReader.GetProfileScanData).ToArray());
        }

        public IProfileSpectrum Average(IList<IProfileSpectrum> mzSpectra)
        {
            var totalSpectra = mzSpectra.Count;
            var interpolatedSpectra = mzSpectra.Select(m => new InterpolatedSpectrum(m)).ToArray();
            // Only spectra with more than 2 points take part, because MzSpacingCalculator reads
            // both end gaps. The calculator is picked by its Constant through FirstWithMin.
            var spacingCalculator = mzSpectra
                .Where(m => m.Length > 2)
                .Select(m => new MzSpacingCalculator(m))
                .FirstWithMin(s => s.Constant);
            var firstMz = mzSpectra.Min(m => m.FirstMz);
            var lastMz = mzSpectra.Max(m => m.LastMz);
            // One spacing is added so the loop condition currentMz < lastMz still reaches the last
            // input point.
            lastMz = lastMz + spacingCalculator.GetSpacingAtMz(lastMz);
            var thisMz = Math.Min(spacingCalculator.GetSpacingAtMz(firstMz), spacingCalculator.GetSpacingAtMz(lastMz));
            var realArraySize = (int)((lastMz - firstMz) / thisMz + 1);

            // The size comes from the smallest end spacing, but the real steps vary along the
            // grid, so the arrays are doubled for headroom. positionCounter records the real
            // length.
            var mz = new double[realArraySize * 2];
            var intensity = new double[realArraySize * 2];
            var positionCounter = 0;
            for (var currentMz = firstMz; currentMz < lastMz; currentMz += spacingCalculator.GetSpacingAtMz(currentMz))
            {
                double sumIntensity = 0;
                for (var specCounter = 0; specCounter < interpolatedSpectra.Length; specCounter++)
                {
                    // Each InterpolatedSpectrum only moves forward, which works because currentMz
                    // rises every step.
                    var thisIntensity = interpolatedSpectra[specCounter].GetIntensity(currentMz);
                    if (thisIntensity > 0)
                    {
                        sumIntensity += thisIntensity;
                    }
                }
                mz[positionCounter] = currentMz;
                // Dividing by every spectrum, not just those with signal, lowers points where some
                // spectra are empty. Example: values 30, 0 and 60 from 3 spectra give 30.
                intensity[positionCounter] = sumIntensity / totalSpectra;
                positionCounter++;
            }

            ISampledNoise noise = null;
            var noises = new List<ISampledNoise>();
            foreach (var spec in mzSpectra)
            {
                // Stops at the first spectrum without noise. The count check below then skips
                // noise averaging unless every spectrum had noise.
                if (spec.SampledNoise == null) break;
                noises.Add(spec.SampledNoise);
            }
            if (noises.Count == mzSpectra.Count)
            {
                noise = new SampledNoiseAverager().Average(mzSpectra.Select(x => x.SampledNoise).ToList());
            }
            return TrimMzSpectrum(ref mz, ref intensity, positionCounter, noise);
        }

        private IProfileSpectrum TrimMzSpectrum(ref double[] mz, ref double[] intensity, int realArraySize, ISampledNoise noise)
        {
            if (realArraySize < 2) throw new Exception("Spectrum too small to trim.");

            // If either end point is non-zero, the spectrum is only cut to its real length and no
            // trimming happens.
            if (realArraySize >= 2 && (intensity[0] > 0 || intensity[realArraySize - 1] > 0))
            {
                Array.Resize(ref mz, realArraySize);
                Array.Resize(ref intensity, realArraySize);
                return new ProfileSpectrum(mz, intensity, noise);
            }
            var currentIndex = 0;
            // Moves currentIndex to the last zero before the first positive point, so a leading
            // zero can be kept.
            while (currentIndex + 1 < realArraySize && intensity[currentIndex + 1] <= 0)
            {
                currentIndex++;
            }
            var positionCounter = 0;
            var newMz = new double[realArraySize + 2];
            var newIntensity = new double[realArraySize + 2];
            var lastAppendedIndex = -1;
            // True while in a zero stretch, including the start. At the next positive point,
            // preceding zeros are added.
            var fillZero = true;
            for (var index = currentIndex; index < realArraySize; index++)
            {
                if (intensity[index] > 0)
                {
                    if (fillZero)
                    {
                        var firstZeroIndex = index - 1;
                        // Walks back over at most _trimmingSize zeros. It does not pass a zero
                        // already added after the previous region, nor currentIndex.
                        while (index - firstZeroIndex <= _trimmingSize && firstZeroIndex > lastAppendedIndex && intensity[firstZeroIndex] <= 0 && firstZeroIndex >= currentIndex)
                        {
                            firstZeroIndex--;
                        }
                        for (var zeroPosition = firstZeroIndex + 1; zeroPosition < index; zeroPosition++)
                        {
                            newMz[positionCounter] = mz[zeroPosition];
                            newIntensity[positionCounter] = intensity[zeroPosition];
                            positionCounter++;
                        }
                    }
                    newMz[positionCounter] = mz[index];
                    newIntensity[positionCounter] = intensity[index];
                    positionCounter++;
                    fillZero = false;
                }
                else
                {
                    //let's say trim is two!
                    //we want 00 before and after each spectrum
                    if (!fillZero)
                    {
                        // After a non-zero region, up to _trimmingSize following zeros are added
                        // and lastAppendedIndex is updated. Example with trimming 1: intensities
                        // [0,0,5,0,0,0,7,0] keep indexes 1, 2, 3, 5, 6 and 7, giving 0,5,0,0,7,0.
                        for (var zeroPosition = index; zeroPosition - index < _trimmingSize && intensity[zeroPosition] <= 0 && zeroPosition < realArraySize; zeroPosition++)
                        {
                            newMz[positionCounter] = mz[zeroPosition];
                            newIntensity[positionCounter] = intensity[zeroPosition];
                            lastAppendedIndex = zeroPosition;
                            positionCounter++;
                        }
                    }
                    fillZero = true;
                }
            }
            Array.Resize(ref newMz, positionCounter);
            Array.Resize(ref newIntensity, positionCounter);
            return new ProfileSpectrum(newMz, newIntensity, noise);
        }

        /// <summary>
        /// Linear interpolation with a cursor that only moves forward. Queries on one instance must
        /// not decrease in m/z, and Average makes new instances on every call.
        /// </summary>
        private class InterpolatedSpectrum
        {
            private readonly double[] _mz;
            private readonly double[] _intensity;
            private int _currentIndex;
            public InterpolatedSpectrum(IMzSpectrum mzSpectrum)
            {
                _mz = mzSpectrum.GetMz();
                _intensity = mzSpectrum.GetIntensity();
            }

            public double GetIntensity(double mz)
            {
                // Advances while the next m/z is below the query, so the query lies between the
                // current point and the next one.
                while (_currentIndex < _mz.Length - 1 && _mz[_currentIndex + 1] < mz)
                {
                    _currentIndex++;
                }
                // At or past the last point, the last intensity is returned unchanged. This also
                // covers a spectrum with a single point.
                if (_currentIndex == _mz.Length - 1)
                    return _intensity[_currentIndex];
                return MathUtility.LinearInterpolationToFindY(mz, _mz[_currentIndex], _intensity[_currentIndex], _mz[_currentIndex + 1], _intensity[_currentIndex + 1]);
            }
        }
    }
}
