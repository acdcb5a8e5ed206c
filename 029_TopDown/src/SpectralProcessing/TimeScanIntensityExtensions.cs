/*
 * Extension methods that measure and reshape chromatograms held as parallel time, scan and
 * intensity arrays: apex lookup, full width at half maximum, trapezoid area, slicing by time,
 * index or scan range, and concatenation. Slicing and concatenation build new
 * TimeScanIntensityData objects from fresh arrays and keep the source's trace type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TopDown.Tools;

namespace TopDown.SpectralProcessing
{
    public static class TimeScanIntensityExtensions
    {
        public static double GetApexRetentionTime(this ITimeScanIntensityData chromatogram)
        {
            double[] times = chromatogram.GetTimes();
            // An empty chromatogram returns 0, since there is no apex to index.
            if (!times.Any())
                return 0;
            int apexIndex = chromatogram.GetApexIndex();
            return times[apexIndex];
        }

        public static double GetApexHeight(this ITimeScanIntensityData chromatogram)
        {
            double[] intensities = chromatogram.GetIntensities();
            int apexIndex = chromatogram.GetApexIndex();
            return intensities[apexIndex];
        }

        /// <summary>
        /// The apex is the position of the largest intensity as reported by IndexOfMax.
        /// </summary>
        public static int GetApexIndex(this ITimeScanIntensityData chromatogram) => chromatogram.GetIntensities().IndexOfMax(x => x);

        public static double GetFullWidthHalfMax(this ITimeScanIntensityData chromatogram)
        {
            int apexIndex = chromatogram.GetApexIndex();
            double[] ys = chromatogram.GetIntensities();
            // Walks out from the apex on each side to the first point strictly below half the apex
            // height, defaulting to the first or last point if none is found, and returns the time
            // between those two points without interpolation. Example: intensities 1,4,10,6,2 at
            // times 0 to 4 give apex 2, threshold 5, left point 1, right point 4 and width 3.
            double yy = ys[apexIndex] / 2;
            int minXIndex = 0;
            for (var i = apexIndex - 1; i >= 0; i--)
            {
                if (ys[i] < yy) { minXIndex = i; break; }
            }
            int maxXIndex = ys.Length - 1;
            for (var i = apexIndex + 1; i < ys.Length; i++)
            {
                if (ys[i] < yy) { maxXIndex = i; break; }
            }
            double[] times = chromatogram.GetTimes();
            return (times[maxXIndex] - times[minXIndex]);
        }

        /// <summary>
        /// Keeps the points whose time lies in the inclusive range, in their original order; scan
        /// numbers are copied only when the source has them.
        /// </summary>
        public static ITimeScanIntensityData GetSlice(this ITimeScanIntensityData chromatogram, double retentionTimeStart, double retentionTimeEnd)
        {
            var chromatogramFull = chromatogram.GetFullData();

            List<double> intensities = [];
            List<double> times = [];
            List<int> scans = [];

            for (int i = 0; i < chromatogram.Length; i++)
            {
                if (chromatogramFull.Times[i] >= retentionTimeStart && chromatogramFull.Times[i] <= retentionTimeEnd)
                {
                    intensities.Add(chromatogramFull.Intensities[i]);
                    times.Add(chromatogramFull.Times[i]);
                    if (chromatogramFull.Scans != null)
                    {
                        scans.Add(chromatogramFull.Scans[i]);
                    }
                }
            }

            return new TimeScanIntensityData(times.ToArray(), scans.ToArray(), intensities.ToArray(), chromatogram.TraceType);
        }

        public static ITimeScanIntensityData GetSliceByIndex(this ITimeScanIntensityData chromatogram, int startIndex, int endIndex)
        {
            // Both ends are inclusive and must satisfy 0 <= start < end < Length, so a slice has
            // at least two points. For example, start 1 and end 4 on five points returns four
            // points.
            if (endIndex >= chromatogram.Length || endIndex <= startIndex)
            {
                throw new ArgumentException(nameof(endIndex));
            }
            if (startIndex < 0 || startIndex >= endIndex)
            {
                throw new ArgumentException(nameof(startIndex));
            }

            var chromatogramFull = chromatogram.GetFullData();

            List<double> intensities = [];
            List<double> times = [];
            List<int> scans = [];

            for (int i = startIndex; i <= endIndex; i++)
            {
                intensities.Add(chromatogramFull.Intensities[i]);
                times.Add(chromatogramFull.Times[i]);
                if (chromatogramFull.Scans != null)
                {
                    scans.Add(chromatogramFull.Scans[i]);
                }
            }

            return new TimeScanIntensityData(times.ToArray(), scans.ToArray(), intensities.ToArray(), chromatogram.TraceType);
        }

        /// <summary>
        /// Integer arguments bind to this scan-range overload and double arguments to the
        /// time-range one. Scan bounds are inclusive, and the call throws when the chromatogram has
        /// no scan numbers.
        /// </summary>
        public static ITimeScanIntensityData GetSlice(this ITimeScanIntensityData chromatogram, int scanStart, int scanEnd)
        {
            var chromatogramFull = chromatogram.GetFullData();
            if (chromatogramFull.Scans == null)
            {
                throw new NotImplementedException("Chromatogram does not contain scan numbers.");
            }

            List<double> intensities = [];
            List<double> times = [];
            List<int> scans = [];

            for (int i = 0; i < chromatogram.Length; i++)
            {
                if (chromatogramFull.Scans[i] >= scanStart && chromatogramFull.Scans[i] <= scanEnd)
                {
                    intensities.Add(chromatogramFull.Intensities[i]);
                    times.Add(chromatogramFull.Times[i]);
                    scans.Add(chromatogramFull.Scans[i]);
                }
            }

            return new TimeScanIntensityData(times.ToArray(), scans.ToArray(), intensities.ToArray(), chromatogram.TraceType);
        }

        /// <summary>
        /// Sums each interval's mean height times its time step, so fewer than two points gives 0.
        /// Example: times 0,1,3 with intensities 2,4,0 give 3 + 4 = 7.
        /// </summary>
        public static double GetTrapezoidArea(this ITimeScanIntensityData chromatogram)
        {
            double[] times = chromatogram.GetTimes();
            double[] intensities = chromatogram.GetIntensities();

            double sum = 0.0;
            for (int i = 1; i < chromatogram.Length; i++)
            {
                var deltaX = times[i] - times[i - 1];
                var averageHeight = (intensities[i] + intensities[i - 1]) / 2;
                sum += averageHeight * deltaX;
            }
            return sum;
        }

        /// <summary>
        /// Appends the second chromatogram's arrays after the first's, keeps scan numbers only if
        /// both have them, and takes the trace type from the first.
        /// </summary>
        public static ITimeScanIntensityData Concat(this ITimeScanIntensityData chromatogram1, ITimeScanIntensityData chromatogram2)
        {
            var chromatogramFull1 = chromatogram1.GetFullData();
            var chromatogramFull2 = chromatogram2.GetFullData();

            double[] times = GetConcatArray(chromatogramFull1.Times, chromatogramFull2.Times);
            double[] intensities = GetConcatArray(chromatogramFull1.Intensities, chromatogramFull2.Intensities);
            int[]? scans = (chromatogramFull1.Scans != null && chromatogramFull2.Scans != null)
                ? GetConcatArray(chromatogramFull1.Scans, chromatogramFull2.Scans) : null;

            if (scans != null)
            {
                // Array.Sort reorders its key array as well, so a copy of the scan numbers is used
                // to order the times. The original then orders itself together with the
                // intensities, leaving all three arrays sorted by scan number.
                int[] scanKeys = (int[])scans.Clone();
                Array.Sort(scanKeys, times);
                Array.Sort(scans, intensities);
            }
            else
            {
                // Without scan numbers, the intensities follow the times into time order.
                Array.Sort(times, intensities);
            }

            return new TimeScanIntensityData(times, scans, intensities, chromatogram1.TraceType);
        }

        private static T[] GetConcatArray<T>(T[] array1, T[] array2)
        {
            // Returns a new array holding array1's elements followed by array2's.
            T[] concatArray = new T[array1.Length + array2.Length];
            array1.CopyTo(concatArray, 0);
            array2.CopyTo(concatArray, array1.Length);
            return concatArray;
        }
    }
}
