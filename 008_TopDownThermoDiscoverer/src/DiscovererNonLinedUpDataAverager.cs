/*
 * Averages centroided spectra from several scans whose peaks need not sit at shared m/z positions.
 * Average reads each scan, and DiscovererMerge joins all their peaks into one array through a
 * priority queue. GroupPeaks, using ShouldBeGrouped, then cuts that array into runs of
 * neighbouring peaks. AverageData collapses each run into one peak, and DiscovererCreateFromPeaks
 * packs the averaged peaks into a CentroidSpectrumWrapper. Intensity, noise and baseline are
 * divided by the number of scans, so a peak missing from some scans counts as zero in those scans.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TopDown.Collections;
using TopDown.Deconvolution;
using TopDown.InstrumentData;
using TopDown.Tools;

namespace TopDown.Thermo.Discoverer
{
    public class DiscovererNonLinedUpDataAverager
    {
        /// <summary>
        /// Merging reads noise, baseline and resolution arrays, so every scan must come back as a
        /// CentroidSpectrumWrapper. The first scan of any other type stops the whole call.
        /// </summary>
        public ICentroidSpectrum Average(IInstrumentDataFileReader fileReader, IEnumerable<int> scanIndexes)
        {
            IList<CentroidSpectrumWrapper> mappedScans = new List<CentroidSpectrumWrapper>();
            foreach (var scanIndex in scanIndexes)
            {
                // Throw error if unexpected type to ensure something isn't known that CentroidSpectrumWrapper can't handle
                var iCentroid = fileReader.GetCentroidScanData(scanIndex);
                if(!(iCentroid is CentroidSpectrumWrapper)) throw new Exception("Expected Centriod Wrapper");

                mappedScans.Add(iCentroid as CentroidSpectrumWrapper);
            }

            return Average(mappedScans);
        }

        public ICentroidSpectrum Average2(IList<ICentroidSpectrum> mzIntensityDatas)
        {
            return null;
        }

        public ICentroidSpectrum Average(IList<CentroidSpectrumWrapper> mzIntensityDatas)
        {
            // A single scan is returned as it is, with no regrouping. With no scans at all,
            // DiscovererMerge yields an empty spectrum, and the check below returns it.
            if (mzIntensityDatas.Count == 1)
                return mzIntensityDatas[0];

            var merged = DiscovererMerge(mzIntensityDatas);
            // This early return is required because GroupPeaks always emits a final group of at
            // least one peak, and on empty arrays its copy would fail.
            if (merged.Length == 0)
                return merged;

            // The scan count includes scans that had no peaks, so those scans also dilute every
            // average.
            int numScans = mzIntensityDatas.Count;

            var averagedPeaks = new List<IPeak>();
            foreach (var group in GroupPeaks(merged))
            {
                var peak = AverageData(group, numScans);
                averagedPeaks.Add(peak);
            }

            return DiscovererCreateFromPeaks(averagedPeaks);
        }

        /// <summary>
        /// Peaks are written in the collection's enumeration order. The wrapper constructor takes
        /// baseline before resolution and noise.
        /// </summary>
        public static CentroidSpectrumWrapper DiscovererCreateFromPeaks(ICollection<IPeak> mzIntensityPairs)
        {
            var mz = new double[mzIntensityPairs.Count];
            var it = new double[mzIntensityPairs.Count];
            var res = new double[mzIntensityPairs.Count];
            var noi = new double[mzIntensityPairs.Count];
            var bas = new double[mzIntensityPairs.Count];
            int i = 0;
            foreach (var pair in mzIntensityPairs)
            {
                mz[i] = pair.Mz;
                it[i] = pair.Intensity;
                res[i] = pair.Resolution;
                noi[i] = pair.Noise;
                bas[i] = pair.Baseline;
                i++;
            }

            return new CentroidSpectrumWrapper(mz, it, bas, res, noi);
        }

        /// <summary>
        /// Holds one scan's arrays after sorting, indexed like the input list. Slots for empty
        /// scans stay null and are never read, because those scans are never queued.
        /// </summary>
        private class ArrayCache
        {
            public double[] Mz { get; set; }
            public double[] Intensity { get; set; }
            public double[] Noise { get; set; }
            public double[] Baseline { get; set; }
            public double[] Resolution { get; set; }
        }

        /// <summary>
        /// Each non-empty scan is sorted and its first peak is queued. Each dequeued peak is copied
        /// to the next output slot, and then that scan's following peak is queued. Every input peak
        /// ends up in the output, so scans with 3, 0 and 5 peaks give 8.
        /// </summary>
        public static CentroidSpectrumWrapper DiscovererMerge(IList<CentroidSpectrumWrapper> mzIntensityDatas)
        {
            // first peak of each list sorted by mz
            var queue = new TopDown.Collections.PriorityQueue<double, Tuple<int, int>>(new ReverseComparer<double>().Compare);
            ArrayCache[] arrays = new ArrayCache[mzIntensityDatas.Count];

            for (int scanIndex = 0; scanIndex < mzIntensityDatas.Count; scanIndex++)
            {
                if (mzIntensityDatas[scanIndex].Length > 0)
                {
                    var mz = mzIntensityDatas[scanIndex].GetMz();
                    var it = mzIntensityDatas[scanIndex].GetIntensity();
                    var noi = mzIntensityDatas[scanIndex].GetNoise();
                    var bas = mzIntensityDatas[scanIndex].GetBaseline();
                    var res = mzIntensityDatas[scanIndex].GetResolution();

                    // Each companion array is sorted against a fresh copy of the still unsorted
                    // m/z array, which keeps it aligned. The m/z array is sorted last because
                    // sorting it first would turn the later keys into already ordered copies, and
                    // the companion arrays would not move.
                    Array.Sort(mz.ToArray(), it);
                    Array.Sort(mz.ToArray(), noi);
                    Array.Sort(mz.ToArray(), bas);
                    Array.Sort(mz.ToArray(), res);
                    Array.Sort(mz);

                    queue.Add(mz[0], new Tuple<int, int>(scanIndex, 0));

                    arrays[scanIndex] = new ArrayCache() { Mz = mz, Intensity = it, Noise = noi, Baseline = bas, Resolution = res};
                }
            }

            int totalNumberOfPeaks = mzIntensityDatas.Sum(m => m.Length);

            var mzOut = new double[totalNumberOfPeaks];
            var itOut = new double[totalNumberOfPeaks];
            var resOut = new double[totalNumberOfPeaks];
            var noiOut = new double[totalNumberOfPeaks];
            var basOut = new double[totalNumberOfPeaks];

            var destIndex = 0;
            while (!queue.IsEmpty())
            {
                Tuple<int, int> item = queue.Dequeue();
                int peakIndex = item.Item2;
                var recordsList = mzIntensityDatas[item.Item1];
                var indexArrays = arrays[item.Item1];

                mzOut[destIndex] = indexArrays.Mz[peakIndex];
                itOut[destIndex] = indexArrays.Intensity[peakIndex];
                noiOut[destIndex] = indexArrays.Noise[peakIndex];
                basOut[destIndex] = indexArrays.Baseline[peakIndex];
                resOut[destIndex] = indexArrays.Resolution[peakIndex];
                destIndex++;

                // A scan's next peak is queued only after its previous peak leaves the queue, so
                // the queue holds at most one entry per scan.
                if (peakIndex + 1 < recordsList.Length)
                {
                    queue.Add(indexArrays.Mz[(peakIndex + 1)],
                        new Tuple<int, int>(item.Item1, peakIndex + 1));
                }
            }

            return new CentroidSpectrumWrapper(mzOut, itOut, basOut, resOut, noiOut);
        }

        /// <summary>
        /// ShouldBeGrouped compares each peak only with the peak just before it. A run can
        /// therefore stretch past one tolerance window as long as each step stays inside one. Each
        /// run is returned as its own small wrapper.
        /// </summary>
        private IEnumerable<CentroidSpectrumWrapper> GroupPeaks(CentroidSpectrumWrapper mzIntensityData)
        {
            mzIntensityData.GetFullCentroidData();
            var mz = mzIntensityData.GetMz();
            var intensity = mzIntensityData.GetIntensity();
            var noise = mzIntensityData.GetNoise();
            var baseline = mzIntensityData.GetBaseline();
            var resolution = mzIntensityData.GetResolution();

            int currentPeakOfGroup = 0;
            int prevIndex = 0;
            for (int currentIndex = 1; currentIndex < mzIntensityData.Length; currentIndex++)
            {
                if (ShouldBeGrouped(mz, resolution, currentIndex))
                {
                    prevIndex = currentIndex;
                    continue;
                }

                // At this point prevIndex equals currentIndex - 1. The closed group therefore ends
                // at the peak just before the one that failed the test.
                int length = prevIndex - currentPeakOfGroup + 1;

                var mzRange = new double[length];
                var itRange = new double[length];
                var noiseRange = new double[length];
                var baseRange = new double[length];
                var resRange = new double[length];

                Array.Copy(mz, currentPeakOfGroup, mzRange, 0, length);
                Array.Copy(intensity, currentPeakOfGroup, itRange, 0, length);
                Array.Copy(noise, currentPeakOfGroup, noiseRange, 0, length);
                Array.Copy(baseline, currentPeakOfGroup, baseRange, 0, length);
                Array.Copy(resolution, currentPeakOfGroup, resRange, 0, length);

                yield return new CentroidSpectrumWrapper(mzRange, itRange, baseRange, resRange, noiseRange);

                currentPeakOfGroup = currentIndex;
                prevIndex = currentIndex;
            }

            // Handle the last peak
            {
                // This emits the group still open after the loop; for a one-peak input, that group
                // is the single peak.
                int length = prevIndex - currentPeakOfGroup + 1;

                var mzRange = new double[length];
                var itRange = new double[length];
                var noiseRange = new double[length];
                var baseRange = new double[length];
                var resRange = new double[length];

                Array.Copy(mz, currentPeakOfGroup, mzRange, 0, length);
                Array.Copy(intensity, currentPeakOfGroup, itRange, 0, length);
                Array.Copy(noise, currentPeakOfGroup, noiseRange, 0, length);
                Array.Copy(baseline, currentPeakOfGroup, baseRange, 0, length);
                Array.Copy(resolution, currentPeakOfGroup, resRange, 0, length);

                yield return new CentroidSpectrumWrapper(mzRange, itRange, baseRange, resRange, noiseRange);
            }
        }

        /// <summary>
        /// The window is the previous m/z divided by the previous resolution. For example, 1000 at
        /// resolution 100000 gives 0.01, so 1000.008 joins the group and 1000.02 starts a new one.
        /// A resolution of zero or less makes that window unusable, so in that case only an
        /// identical m/z joins.
        /// </summary>
        private bool ShouldBeGrouped(double[] mz, double[] resolution, int i)
        {
            var currentMz = mz[i];
            var previousMz = mz[i-1];
            var previousResolution = resolution[i-1];
            if (previousResolution <= 0)
                return currentMz == previousMz;
            return currentMz <= (previousMz + (previousMz / previousResolution));
        }

        /// <summary>
        /// The m/z is the intensity-weighted mean of the group, while intensity, noise and baseline
        /// are summed and then divided by the scan count. For example, with 2 scans, peaks 500.0 at
        /// intensity 100 and 500.004 at intensity 300 give m/z 200001.2 / 400 = 500.003 and
        /// intensity 400 / 2 = 200. If every intensity in the group is zero, the m/z is 0/0, which
        /// is NaN.
        /// </summary>
        private Peak AverageData(CentroidSpectrumWrapper group, int numScans)
        {
            double totalIntensity = 0;
            double noise = 0;
            double baseline = 0;

            // This starts at positive infinity so that the first peak's resolution can replace it.
            double resolution = double.PositiveInfinity;
            double mz = 0;

            var arMz = group.GetMz();
            var arIt = group.GetIntensity();
            var arNoi = group.GetNoise();
            var arBas = group.GetBaseline();
            var arRes = group.GetResolution();

            for (int i = 0; i < group.Length; i++)
            {
                totalIntensity += arIt[i];
                noise += arNoi[i];
                baseline += arBas[i];

                MathUtility.ReplaceIfLess(arRes[i], ref resolution);

                mz += (arMz[i] * arIt[i]);
            }

            mz /= totalIntensity;

            var avgNoi = noise/numScans;
            var avgBas = baseline/numScans;
            // The noise above the baseline shrinks by the square root of the scan count and is
            // then added back onto the baseline. For example, 4 scans with noise sum 40 and
            // baseline sum 20 give averages of 10 and 5, and (10 - 5) / 2 + 5 = 7.5.
            avgNoi = avgNoi - avgBas;
            avgNoi = avgNoi/Math.Sqrt(numScans);
            avgNoi = avgNoi + avgBas;

            return new Peak(mz, totalIntensity / numScans, avgNoi, avgBas, resolution, 0, group.Length);
        }
    }
}
