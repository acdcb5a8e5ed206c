/*
 * Estimates a noise baseline and noise level across a spectrum by sliding a fixed-width m/z window
 * in fixed steps and analysing the intensity distribution inside each window. Every CalculateNoise
 * overload checks its inputs and passes an m/z range to fill_noise_arrays. That method records
 * each window's centre and the two values from guess_noise_level in a SampledNoise.
 * guess_noise_level builds a smoothed cumulative count of points below 1000 thresholds around the
 * window median, differentiates it, and reads the position and half-maximum width of its peak. The
 * m/z array must be ascending, since windows are located by binary search.
 */
using MathNet.Numerics.Statistics;
using TopDown.MassSpectrometry;
using TopDown.SpectralProcessing;
using TopDownProteomics.MassSpectrometry;

namespace TopDown.Cadmium
{
    public class I2MSNoiseCalculator : INoiseCalculator
    {
        /// <summary>
        /// Number of thresholds per window; they are centred on the median, so half of them lie
        /// below it.
        /// </summary>
        private const int N_BINS = 1000;
        private const int N_BINS_DIV_2 = N_BINS / 2;
        /// <summary>
        /// WindowSize is the m/z width of each window, and RecalculationDistance is the step
        /// between window starts.
        /// </summary>
        public double WindowSize { get; }
        public double RecalculationDistance { get; }
        public I2MSNoiseCalculator(double windowSize, double recalculationDistance)
        {
            WindowSize = windowSize;
            RecalculationDistance = recalculationDistance;
        }

        public ISampledNoise CalculateNoise(IMzIntensityData spectrum)
        {
            if (spectrum == null) throw new System.ArgumentNullException("spectrum");
            return fill_noise_arrays(spectrum.GetMz(), spectrum.GetIntensity(), spectrum.FirstMz, spectrum.LastMz);
        }

        public ISampledNoise CalculateNoise(double[] mz, double[] intensity)
        {
            if (mz == null) throw new System.ArgumentNullException("mz");
            if (intensity == null) throw new System.ArgumentNullException("intensity");
            // Uses the first and last m/z as the range, so the array must not be empty.
            return fill_noise_arrays(mz, intensity, mz[0], mz[mz.Length - 1]);
        }

        public ISampledNoise CalculateNoise(double[] mz, double[] intensity, double startMz, double endMz)
        {
            if (mz == null) throw new System.ArgumentNullException("mz");
            if (intensity == null) throw new System.ArgumentNullException("intensity");
            return fill_noise_arrays(mz, intensity, startMz, endMz);
        }

        private ISampledNoise fill_noise_arrays(double[] mz, double[] intensity, double range_low_mz, double range_high_mz)
        {
            double windowSize = this.WindowSize;
            double windowSpacing = this.RecalculationDistance;
            double windowCenter;
            double windowLowMz;
            double windowHighMz;
            double noiseLevel;
            double baseLine;

            // One window per started step: a range of 1000 to 1010 with step 3 gives Ceiling(10/3)
            // = 4 windows, starting at 1000, 1003, 1006 and 1009.
            int numWindows = (int)(System.Math.Ceiling((range_high_mz - range_low_mz) / windowSpacing));
            double[] noise_mz = new double[numWindows];
            double[] noise_levels = new double[numWindows];
            double[] noise_baselines = new double[numWindows];

            windowLowMz = range_low_mz;
            windowHighMz = range_low_mz + windowSize;
            for (int i = 0; i < numWindows; i++)
            {
                guess_noise_level(out noiseLevel, out baseLine, windowLowMz, windowHighMz, mz.Length, mz, intensity);
                noise_levels[i] = noiseLevel;
                noise_baselines[i] = baseLine;
                windowCenter = (windowHighMz + windowLowMz) / 2d;
                noise_mz[i] = windowCenter;
                windowLowMz += windowSpacing;
                windowHighMz = windowLowMz + windowSize;
                // Only windows after the first are clipped to the range end. With width 5, the
                // last window in the example above becomes 1009 to 1010, which also shifts its
                // recorded centre.
                if (windowHighMz > range_high_mz)
                {
                    windowHighMz = range_high_mz;
                }
            }

            return new SampledNoise(noise_mz, noise_baselines, noise_levels);
        }

        private static void guess_noise_level(out double noise_baseline, out double noise_level, double mz_low, double mz_high, int length, double[] spectrum_mz, double[] spectrum_intensities)
        {
            // point_from_mz returns the insertion point for an m/z that is not present, so
            // endPoint can be the first point above mz_high and is still included. The clamps keep
            // both ends inside the arrays.
            int startPoint = point_from_mz(mz_low, length, spectrum_mz);
            int endPoint = point_from_mz(mz_high, length, spectrum_mz);
            if (endPoint > length - 1) endPoint = length - 1;
            if (startPoint < 0) startPoint = 0;
            int windowSize = 1 + (endPoint - startPoint);
            double[] window = new double[windowSize];
            System.Array.Copy(spectrum_intensities, startPoint, window, 0, windowSize);
            double median = MathNet.Numerics.Statistics.Statistics.Median(window);
            var stdev = MathNet.Numerics.Statistics.Statistics.StandardDeviation(window);
            double binSize = 1.0;
            // Thresholds are spaced at 0.4% of the window's standard deviation, so 1000 of them
            // span about four standard deviations around the median. A standard deviation of 250
            // gives steps of 1, and a NaN deviation leaves the spacing at 1.0.
            if (!double.IsNaN(stdev)) binSize = stdev * 0.004;
            double[] x_array = new double[N_BINS];
            double[] baseline_noise_by_mz;
            double max_derriv_val;
            int max_derriv_index;
            int number_above_half_max = 0;

            // x_array[i] counts window points below threshold i, which gives a non-decreasing
            // cumulative count over the thresholds. Thresholds below zero are raised to zero.
            for (int i = 0; i < N_BINS; ++i)
            {
                x_array[i] = 0.0;
                double intensity_threshold = median + (i - N_BINS_DIV_2) * binSize;
                if (intensity_threshold < 0.0)
                {
                    intensity_threshold = 0.0;
                }
                for (int j = startPoint; j <= endPoint; ++j)
                {
                    if (spectrum_intensities[j] < intensity_threshold)
                    {
                        x_array[i]++;
                    }
                }
            }
            // Five passes of a five-point moving average smooth the count before it is
            // differentiated.
            for (int i = 0; i < 5; ++i)
                boxcar_smooth(x_array, N_BINS, 5);
            baseline_noise_by_mz = new double[N_BINS];
            // Central differences turn the cumulative count into the number of points per
            // threshold step; entries 0 and 999 stay zero.
            for (int i = 1; i < 999; ++i)
            {
                baseline_noise_by_mz[i] = (x_array[i + 1] - x_array[i - 1]) / 2.0;
            }
            // The peak of that density marks the most common intensity step, and its index becomes
            // the baseline's offset from the median.
            get_both_maxes(0, 999, baseline_noise_by_mz, out max_derriv_val, out max_derriv_index);
            // Counting entries above half the peak measures the peak's full width at half maximum,
            // in threshold steps.
            for (int i = 0; i < N_BINS; ++i)
            {
                if (baseline_noise_by_mz[i] > 0.5 * max_derriv_val)
                    ++number_above_half_max;
            }
            //Estimate the background level of noise
            noise_baseline = median + (binSize * ((double)max_derriv_index - N_BINS_DIV_2));
            //Estimate the level of noise
            noise_level = System.Math.Max(noise_baseline, (binSize * number_above_half_max));
        }

        /// <summary>
        /// Replaces each entry with the mean of its neighbourhood: width 5 averages i-2 to i+2,
        /// while an even width of 4 averages i-1 to i+2. Near the ends the neighbourhood is cut to
        /// the array and divided by its actual size. Results go to a separate buffer so that every
        /// mean uses unsmoothed values.
        /// </summary>
        private static void boxcar_smooth(double[] array, int data_size, int boxcar_width)
        {
            double[] arrayOutput = new double[data_size];

            int arrayOffset = boxcar_width / 2;
            int IsEvenEven = 1 - boxcar_width % 2;

            for (int i = 0; i < data_size; ++i)
            {
                int firstIndex = i - arrayOffset + IsEvenEven;
                if (firstIndex < 0)
                    firstIndex = 0;

                int lastIndex = i + arrayOffset;
                if (lastIndex > data_size - 1)
                    lastIndex = data_size - 1;
                double sum = 0;
                for (int j = firstIndex; j <= lastIndex; j++)
                    sum += array[j];
                sum /= lastIndex - firstIndex + 1;
                arrayOutput[i] = sum;
            }

            for (int i = 0; i < data_size; ++i)
            {
                array[i] = arrayOutput[i];
            }
        }

        private static int point_from_mz(double mz, int length, double[] spectrum_mz)
        {
            // Array.BinarySearch returns the bitwise complement of the next larger element's index
            // when mz is absent, so ~x is the insertion point and may equal the array length.
            int x = System.Array.BinarySearch(spectrum_mz, mz);
            if (x >= 0) 
                return x;
            return ~x;
        }

        /// <summary>
        /// Checks indices after start_index and before last_index against data[start_index]. Only a
        /// strictly greater value replaces the maximum, so ties keep the earliest index, and
        /// start_index is returned when nothing exceeds it.
        /// </summary>
        private static void get_both_maxes(int start_index, int last_index, double[] data, out double max_value, out int max_index)
        {
            double maxValue = data[start_index];
            int maxIndex;
            int index = start_index;
            for (maxIndex = start_index + 1; maxIndex < last_index; ++maxIndex)
            {
                if (data[maxIndex] > maxValue)
                {
                    index = maxIndex;
                    maxValue = data[maxIndex];
                }
            }
            max_value = maxValue;
            max_index = index;
        }
    }
}
