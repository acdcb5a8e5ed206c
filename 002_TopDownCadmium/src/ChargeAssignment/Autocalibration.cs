/*
 * Finds the charge-to-slope coefficient that makes ion masses cluster best. Each ion's slope,
 * divided by the current coefficient, gives a raw charge. BootStrap then sweeps a scale k and, for
 * each k, rounds the raw charges, bins the masses and scores how tightly they pile up. It then
 * removes a linear trend from the scores. FindCoefficient takes that list, smooths it with a
 * moving average, picks the peak and returns the vertex of a parabola fitted through the peak and
 * its two neighbours.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TopDown.Tools;

namespace TopDown.Cadmium.ChargeAssignment
{
    public record ScorePair(double Coefficient, double Score);
    public record AutoCalIon(double Mz, double RawCharge);

    public class Autocalibration
    {
        /// <summary>
        /// Bins per mass unit: 10 gives bins 0.1 wide.
        /// </summary>
        private int binDensity = 10;
        /// <summary>
        /// Coefficient used to turn slopes into raw charges; every returned ScorePair coefficient
        /// is k times this value.
        /// </summary>
        private double chargeToSlope;

        public Autocalibration(double initialCoefficient)
        {
            chargeToSlope = initialCoefficient;
        }

        public List<ScorePair> BootStrap<T>(ICollection<T> ions, double startK = 0.75, double stopK = 1.33, double stepK = .0025)
            where T : IMzSlope
        {
            // Raw charge is slope divided by the coefficient, so k near 1 means the current
            // coefficient is about right.
            var workSet = ions.Select(x => new AutoCalIon(x.Mz, x.Slope / chargeToSlope)).ToArray();

            return BootStrap(workSet, workSet.Length, startK, stopK, stepK);
        }

        public List<ScorePair> BootStrap<T>(ReadOnlySpan<T> ions, double startK = 0.75, double stopK = 1.33, double stepK = .0025)
            where T : IMzSlope
        {
            // The rented array may be longer than ions, so the real count is passed on and only
            // that many entries are read.
            var workSetArray = System.Buffers.ArrayPool<AutoCalIon>.Shared.Rent(ions.Length);            
            
            try
            {
                for(int i = 0; i < ions.Length; i++)
                {
                    workSetArray[i] = new AutoCalIon(ions[i].Mz, ions[i].Slope / chargeToSlope);
                }
                return BootStrap(workSetArray, ions.Length, startK, stopK, stepK);
            }
            finally
            {
                System.Buffers.ArrayPool<AutoCalIon>.Shared.Return(workSetArray);
            }
        }

        /// <summary>
        /// Precondition: startK must not exceed stopK, or scores stays empty and scores[0] below
        /// throws. With no ions, every k scores 0.
        /// </summary>
        private List<ScorePair> BootStrap(AutoCalIon[] workSet, int count, double startK = 0.75, double stopK = 1.33, double stepK = .0025)
        {
            double minMz = Double.MaxValue;
            double maxMz = Double.MinValue;

            for (int i = 0; i < count; i++)
            {
                minMz = Math.Min(minMz, workSet[i].Mz);
                maxMz = Math.Max(maxMz, workSet[i].Mz);
            }

            // With zero or one ion this range is 0, so the window below admits no ions and all
            // scores are 0.
            double earliestChargeStateRange = maxMz - minMz;

            int x = 1;
            double delta = earliestChargeStateRange / x;

            const int y = 1;
            // With x and y both 1, delta is the full range, so endZ equals maxMz and startZ equals
            // minMz.
            var endZ = minMz + delta * y;
            var startZ = endZ - delta;

            int binNumber;
            double mass;
            var scores = new List<ScorePair>();

            // About (stopK - startK) / stepK + 1 passes; with the defaults, roughly 233. Repeated
            // float addition can shift or drop the last step.
            for (double k = startK; k <= stopK; k += stepK)
            {
                var bins = new Dictionary<int, long>();
                double score = 0;

                for (int i = 0; i < count; i++)
                {
                    AutoCalIon ion = workSet[i];

                    // The window is half-open, so an ion at exactly maxMz is skipped.
                    if (ion.Mz >= startZ && ion.Mz < endZ)
                    {
                        // Charge is raw charge over k rounded half up; raw 10.4 at k = 0.8 gives
                        // 13.0, and floor(13.5) = 13.
                        mass = mzToMass(ion.Mz, Math.Floor((ion.RawCharge / k) + 0.5));
                        binNumber = binIndex(mass);

                        if (!bins.ContainsKey(binNumber))
                        {
                            bins[binNumber] = 1;
                        }
                        else
                        {
                            bins[binNumber] += 1;
                        }
                    }
                }

                foreach (var item in bins)
                {
                    // Summing squared counts rewards piling: 4 ions in one bin score 16, but 4
                    // ions in separate bins score 4.
                    score += item.Value * item.Value;
                }

                scores.Add(new ScorePair(k * chargeToSlope, score));
            }

            // Slope of the line from the first score to the last, divided by the count rather than
            // count - 1.
            var deltaScore = (scores[scores.Count - 1].Score - scores[0].Score) / (scores.Count);

            for (int i = 0; i < scores.Count; i++)
            {
                // Subtracts the ramp; scores 10, 20, 40 give delta 10 and become 10, 10, 20.
                scores[i] = new ScorePair(scores[i].Coefficient, scores[i].Score - i * deltaScore);
            }

            return scores;
        }

        /// <summary>
        /// Precondition: scores needs at least 2 * boxcarSize - 1 entries so the search loop finds
        /// a point with both neighbours present.
        /// </summary>
        public static double FindCoefficient(List<ScorePair> scores, int boxcarSize = 9)
        {
            var numbers = scores.Select(x => Convert.ToSingle(x.Score)).ToArray();
            var filter = GetWindow(boxcarSize);
            // Full convolution has scores.Count + boxcarSize - 1 points. Point i averages scores i
            // - boxcarSize + 1 through i.
            var filtered = DirectFullConvolve(numbers, filter);

            var maxK = 0;
            float maxS = float.MinValue;

            // Only points whose window lies wholly inside scores are searched; with 9 that starts
            // at index 8.
            for (int i = boxcarSize - 1; i < filtered.Length - boxcarSize + 1; i++) // The ends are not reliable
            {
                if (filtered[i] > maxS)
                {
                    maxS = filtered[i];
                    maxK = i;
                }
            }

            // Maps the filtered index to the centre of its window in scores; filtered 8 with size
            // 9 averages scores 0..8, whose centre is 4.
            var kSinceOne = maxK - (boxcarSize / 2);

            // X values are the coefficients around the centre, and Y values are the smoothed
            // scores at the matching filtered indices.
            var (a, b, c) = MathUtility.FitQuadraticToThreePoints(
                scores[kSinceOne - 1].Coefficient, scores[kSinceOne].Coefficient, scores[kSinceOne + 1].Coefficient,
                filtered[maxK - 1], filtered[maxK], filtered[maxK + 1]);

            // X of the parabola's vertex, from y = ax² + bx + c.
            return -b / (2 * a);
        }

        /// <summary>
        /// Output i is the sum of a[i - k] * b[k], with indices outside a counted as zero.
        /// </summary>
        static float[] DirectFullConvolve(float[] a, float[] b)
        {
            var convolutionLength = a.Length + b.Length - 1;
            var convolution = new float[convolutionLength];

            for (int i = 0; i < convolutionLength; i++)
            {
                var j = i;
                float sumAccumulator = 0;

                for (int k = 0; k < b.Length; k++)
                {
                    if (j >= 0 && j < a.Length)
                    {
                        sumAccumulator += a[j] * b[k];
                    }

                    j--;
                    // Written on every k, so after the last k the slot holds the full sum.
                    convolution[i] = sumAccumulator;
                }
            }

            return convolution;
        }

        /// <summary>
        /// Equal weights that sum to 1, so convolving with it gives a moving average.
        /// </summary>
        static float[] GetWindow(int count)
        {
            var window = new float[count];

            for (int i = 0; i < count; i++)
            {
                window[i] = 1f / count;
            }

            return window;
        }

        double mzToMass(double mz, double charge)
        {
            // Subtracts a fixed constant from m/z, then multiplies by the charge.
            return (mz - 1.007825) * charge;
        }

        int binIndex(double mass)
        {
            // Adds 1, then truncates toward zero; mass 1234.56 gives 12346.6, so bin 12346.
            return (int)(mass * binDensity + 1);
        }
    }
}
