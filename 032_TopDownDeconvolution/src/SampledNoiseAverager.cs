/*
 * Averages several sampled noise spectra into one by resampling them onto a common m/z grid. Each
 * input is wrapped in an InterpolatedSpectrum, whose cursor only moves forward, and the grid is
 * walked in ascending m/z so that each wrapper is scanned once. The grid spacing comes from one
 * spectrum's MzSpacingCalculator, and the result is trimmed to the points actually produced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TopDown.Tools;

namespace TopDown.Deconvolution
{
    public class SampledNoiseAverager
    {
        /// <summary>
        /// Reads intensity and baseline at any m/z by linear interpolation between neighbouring
        /// samples. GetIntensity and GetBaseline share one cursor, so calls must come in
        /// non-decreasing m/z order.
        /// </summary>
        class InterpolatedSpectrum
        {
            private readonly double[] _mz;
            private readonly double[] _intensity;
            private readonly double[] _baseline;
            private int _currentIndex;

            public InterpolatedSpectrum(ISampledNoise noise)
            {
                _mz = noise.GetMz();
                _intensity = noise.GetIntensity();
                _baseline = noise.GetBaseline();
            }

            public double GetIntensity(double mz)
            {
                // Moves the cursor to the last sample whose successor is not below mz; the cursor
                // never steps back.
                while (_currentIndex < _mz.Length - 1 && _mz[_currentIndex + 1] < mz)
                {
                    _currentIndex++;
                }
                // Beyond the last sample, the last value is returned unchanged.
                if (_currentIndex == _mz.Length - 1)
                {
                    return _intensity[_currentIndex];
                }
                return MathUtility.LinearInterpolationToFindY(mz, _mz[_currentIndex], _intensity[_currentIndex],
                    _mz[_currentIndex + 1], _intensity[_currentIndex + 1]);
            }
            public double GetBaseline(double mz)
            {
                while (_currentIndex < _mz.Length - 1 && _mz[_currentIndex + 1] < mz)
                {
                    _currentIndex++;
                }
                if (_currentIndex == _mz.Length - 1)
                {
                    return _baseline[_currentIndex];
                }
                return MathUtility.LinearInterpolationToFindY(mz, _mz[_currentIndex], _baseline[_currentIndex],
                    _mz[_currentIndex + 1], _baseline[_currentIndex + 1]);
            }
        }

        public ISampledNoise Average(IList<ISampledNoise> mzSpectra)
        {
            var totalCount = mzSpectra.Count;
            var interpolatedSpectra = mzSpectra.Select(m => new InterpolatedSpectrum(m)).ToArray();
            // Uses the calculator chosen by FirstWithMin on Constant, taken only from spectra with
            // more than two points.
            var spacingCalculator = mzSpectra.Where(m=>m.Length>2).Select(m => new MzSpacingCalculator(m)).
                FirstWithMin(s => s.Constant);
            var minMz = mzSpectra.Min(m => m.FirstMz);
            var maxMz = mzSpectra.Max(m => m.LastMz);
            var minSpacing = Math.Min(spacingCalculator.GetSpacingAtMz(minMz), spacingCalculator.GetSpacingAtMz(maxMz));
            // Estimates the point count at the smallest spacing: m/z 400 to 2000 at a spacing of
            // 0.01 gives 160001.
            var resampledLength = (int)((maxMz - minMz) / minSpacing + 1);

            // Extends the bound by one step so that the loop, which stops below maxMz, still
            // reaches the last input m/z.
            maxMz += spacingCalculator.GetSpacingAtMz(maxMz);
            // The arrays are sized at twice the estimate as headroom for the variable step, then
            // trimmed to index below.
            var resampledMz = new double[resampledLength*2];
            var resampledIntensity = new double[resampledLength*2];
            var resampledBaseline = new double[resampledLength*2];
            var index = 0;
            for (var mz = minMz; mz < maxMz; mz += spacingCalculator.GetSpacingAtMz(mz))
            {
                var intensity = 0.0;
                var baseline = 0.0;
                for (var i = 0; i < interpolatedSpectra.Length; i++)
                {
                    var intensityValue = interpolatedSpectra[i].GetIntensity(mz);
                    // Non-positive values add nothing to the sum but still count in the division
                    // by totalCount.
                    if (intensityValue > 0)
                    {
                        intensity += intensityValue;
                    }
                    var baselineValue = interpolatedSpectra[i].GetBaseline(mz);
                    if (baselineValue > 0)
                    {
                        baseline += baselineValue;
                    }
                }
                resampledMz[index] = mz;
                resampledIntensity[index] = intensity / totalCount;
                resampledBaseline[index] = baseline / totalCount;
                // Shrinks the part above the baseline by the square root of the spectrum count: an
                // average of 10, a baseline of 4 and four spectra give (10-4)/2+4 = 7.
                resampledIntensity[index] -= resampledBaseline[index];
                resampledIntensity[index] /= Math.Sqrt(totalCount);
                resampledIntensity[index] += resampledBaseline[index];
                index++;
            }

            Array.Resize(ref resampledMz, index);
            Array.Resize(ref resampledIntensity, index);
            Array.Resize(ref resampledBaseline, index);

            return new SampledNoise(resampledMz, resampledIntensity, resampledBaseline);
        }
    }
}
