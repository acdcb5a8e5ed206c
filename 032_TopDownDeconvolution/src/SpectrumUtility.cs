/*
 * Provides spectrum helpers: an in-place ppm shift of m/z values, and a merge of centroid spectra
 * into one list whose order comes from a priority queue keyed on m/z.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TopDown.Collections;
using TopDown.Tools;

namespace TopDown.Deconvolution
{
    public static class SpectrumUtility
    {
        public static void ShiftPpm(this IMzSpectrum spectrum, double ppmShift)
        {
            var length = spectrum.Length;
            var spectrumMz = spectrum.GetMz();

            for (var i = 0; i < length; i++)
            {
                // Multiplies each m/z in the array returned by GetMz by 1 + ppm/1E6, so a 5 ppm
                // shift moves 1000 to 1000.005.
                spectrumMz[i] = ppmShift * 1E-6 * spectrumMz[i] + spectrumMz[i];
            }
        }
        public static ICentroidSpectrum Merge(IList<ICentroidSpectrum> mzIntensityDatas)
        {
            // Each queue entry carries a (spectrum index, position) pair under a reversed
            // comparer, and each spectrum keeps at most one entry queued at a time.
            var queue = new TopDown.Collections.PriorityQueue<double, Tuple<int, int>>(new ReverseComparer<double>().Compare);
            var cache = new ArrayCache[mzIntensityDatas.Count];
            for (var i = 0; i < mzIntensityDatas.Count; i++)
            {
                if (mzIntensityDatas[i].Length > 0)
                {
                    var mz = mzIntensityDatas[i].GetMz();
                    var intensity = mzIntensityDatas[i].GetIntensity();
                    var resolution = mzIntensityDatas[i].GetResolution();
                    // Intensity and resolution are reordered using throwaway copies of the
                    // unsorted m/z as keys. The m/z array itself is sorted last, because sorting
                    // it first would leave the keyed sorts nothing to reorder.
                    Array.Sort(mz.ToArray(), intensity);
                    Array.Sort(mz.ToArray(), resolution);
                    Array.Sort(mz);

                    // Seeds the queue with the lowest m/z of each non-empty spectrum; empty
                    // spectra get no cache entry.
                    queue.Add(mz[0], Tuple.Create(i, 0));
                    cache[i] = new ArrayCache { Mz = mz, Intensity = intensity, Resolution = resolution };
                }
            }

            // Every input point is written exactly once, so the output length is the sum of the
            // input lengths.
            var differentSize = mzIntensityDatas.Sum(m => m.Length);

            var mergedMz = new double[differentSize];
            var mergedIntensity = new double[differentSize];
            var mergedResolution = new double[differentSize];
            var index = 0;
            while (!queue.IsEmpty())
            {
                var tuple = queue.Dequeue();
                var mzSpectra = tuple.Item2;

                var mzIntensity = mzIntensityDatas[tuple.Item1];
                var arrayCache = cache[tuple.Item1];
                
                mergedMz[index] = arrayCache.Mz[mzSpectra];
                mergedIntensity[index] = arrayCache.Intensity[mzSpectra];
                mergedResolution[index] = arrayCache.Resolution[mzSpectra];
                index++;
                // Queues the next point of the same spectrum once the current one has been taken.
                if (mzSpectra + 1 < mzIntensity.Length)
                {
                    queue.Add(arrayCache.Mz[mzSpectra + 1], Tuple.Create(tuple.Item1, mzSpectra + 1));
                }
            }

            return new CentroidSpectrum(mergedMz, mergedIntensity, mergedResolution);
        }

        private class ArrayCache
        {
            public double[] Mz { get; set; }
            public double[] Intensity { get; set; }
            public double[] Resolution { get; set; }
        }
    }
}
