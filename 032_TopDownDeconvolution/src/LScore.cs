/*
 * Gives a theoretical isotope envelope a single error score against an observed envelope, matched
 * peak for peak by index. If the observed spectrum carries sampled noise, theoretical peaks at or
 * below the interpolated noise are first masked to -1 in both intensity arrays. The missing-peak
 * check then runs; a null result, or every peak being masked, yields positive infinity. Otherwise
 * the score is a weighted sum of the RMS m/z error, the RMS scaled intensity error and the count
 * of missing peaks. The weights depend on how many theoretical peaks there are.
 */
using System;
using System.Linq;
using MathNet.Numerics;

namespace TopDown.Deconvolution
{
    public class LScore
    {
        /// <summary>
        /// Upper limit on any one peak's scaled intensity error. It is applied before the
        /// lower-observed penalty, so a single peak contributes at most 1.0.
        /// </summary>
        private const double _intensityDifferenceMax = 0.5;
        private const double _intensityObservedLowerPenalty = 2;

        /// <summary>
        /// More zero-intensity observed peaks than this rejects the envelope.
        /// </summary>
        private const int _maxAllowedMissingPeaks = 2;
        /// <summary>
        /// The theoretical peak count minus the missing count must reach this value, or the
        /// envelope is rejected.
        /// </summary>
        private const int _requiredPeakCount = 2;

        /// <summary>
        /// Minimum run of consecutive positive observed peaks: the observed length minus 3. For
        /// example, 6 observed peaks need a run of 3.
        /// </summary>
        private readonly Func<int, int> _requiredConsecutivePeaksFunc = observedPeakCount => observedPeakCount - _maxAllowedMissingPeaks - 1;

        /// <summary>
        /// Both spectra are indexed by the same position, so observed must have at least as many
        /// points as theoretical.
        /// </summary>
        public double ScoreSingleEnvelope(IMzSpectrum theoretical, IMzSpectrum observed)
        {
            if (observed.SampledNoise != null)
            {
                var theorMass = theoretical.GetMz();
                var theorIntensity = new double[theoretical.Length];
                var obsIntensity = new double[observed.Length];
                // Masking works on copies, so the caller's intensity arrays are not changed.
                Array.Copy(theoretical.GetIntensity(), theorIntensity, theoretical.Length);
                Array.Copy(observed.GetIntensity(), obsIntensity, observed.Length);
                var noiseSpline = MathNet.Numerics.Interpolate.Linear(observed.SampledNoise.GetMz(), observed.SampledNoise.GetIntensity());
                var peakExists = false;

                for (var i = 0; i < theoretical.Length; i++)
                {
                    // Example: a theoretical intensity of 50 where the interpolated noise is 80
                    // sets both intensities at that index to -1. ScoreMissingPeaks then skips that
                    // index.
                    if (theorIntensity[i] <= noiseSpline.Interpolate(theorMass[i]))
                    {
                        theorIntensity[i] = -1;
                        obsIntensity[i] = -1;
                    }
                    else
                    {
                        peakExists = true;
                    }
                }
                if (!peakExists)
                {
                    return Double.PositiveInfinity;
                }
                // Only intensities are masked, and the m/z arrays are kept, so masked peaks still
                // count toward ScoreMz.
                theoretical = new MzSpectrum(theorMass, theorIntensity);
                observed = new MzSpectrum(observed.GetMz(), obsIntensity);
            }
            var missingScore = ScoreMissingPeaks(theoretical, observed);
            if (missingScore == null)
            {
                return Double.PositiveInfinity;
            }
            var mzScore = ScoreMz(theoretical, observed);
            var intensityScore = ScoreIntensity(theoretical, observed);
            var numMissingPeaks = missingScore.Value;
            // Weights use the full theoretical length, masked peaks included. Example with 3
            // peaks: m/z error 0.01, intensity error 0.2 and 1 missing gives 4.987*0.01 +
            // 1.565*0.2 + 0.277*1 ≈ 0.640.
            var mzWeight = GetMzWeight(theoretical.Length);
            var intensityWeight = GetIntensityWeight(theoretical.Length);
            var missingPeaksWeight = GetMissingPeaksWeight(theoretical.Length);
            return mzWeight * mzScore + intensityWeight * intensityScore + missingPeaksWeight * numMissingPeaks;
        }

        /// <summary>
        /// Peak counts 2, 3 and 4 have their own weights. Any other count, 1 or 5 and up included,
        /// uses the default.
        /// </summary>
        private double GetMzWeight(int numTheoreticalPeaks)
        {
            switch (numTheoreticalPeaks)
            {
                case 2:
                    return 3.237;
                case 3:
                    return 4.987;
                case 4:
                    return 3.942;
                default:
                    return 3.820;
            }
        }

        private double GetIntensityWeight(int numTheoreticalPeaks)
        {
            switch (numTheoreticalPeaks)
            {
                case 2:
                    return 0.851;
                case 3:
                    return 1.565;
                case 4:
                    return 1.448;
                default:
                    return 1.349;
            }
        }

        private double GetMissingPeaksWeight(int numTheoreticalPeaks)
        {
            // With only two peaks, missing peaks add nothing to the score.
            switch (numTheoreticalPeaks)
            {
                case 2:
                    return 0.000;
                case 3:
                    return 0.277;
                case 4:
                    return 0.386;
                default:
                    return 0.096;
            }
        }

        private double ScoreMz(IMzSpectrum theoretical, IMzSpectrum observed)
        {
            double totalMzError = 0;
            var theorMz = theoretical.GetMz();
            var observedMz = observed.GetMz();

            for (var i = 0; i < theoretical.Length; i++)
            {
                var theoreticalMz = theorMz[i];
                var observedMzVal = observedMz[i];
                // Observed points with m/z of 0 or below are skipped, yet the divisor stays the
                // full length, so they count as zero error.
                if (observedMzVal > 0)
                {
                    totalMzError += Math.Pow(theoreticalMz - observedMzVal, 2);
                }
            }
            return Math.Sqrt(totalMzError / theoretical.Length);
        }

        private double ScoreIntensity(IMzSpectrum theoretical, IMzSpectrum observed)
        {
            var theorIntensity = theoretical.GetIntensity();
            var obsIntensity = observed.GetIntensity();

            var maxIntensity = theorIntensity.Max();
            // Both spectra are scaled by the theoretical maximum, not each by its own. Masked
            // peaks are -1/max in both, so their error is 0.
            var scaledTheorIntensity = theorIntensity.Select(d => d / maxIntensity).ToList();
            var scaledObsIntensity = obsIntensity.Select(d => d / maxIntensity).ToList();

            double totalIntensityError = 0;
            for (var i = 0; i < scaledTheorIntensity.Count; i++)
            {
                var theorInt = scaledTheorIntensity[i];
                var obsInt = scaledObsIntensity[i];
                var intError = Math.Abs(theorInt - obsInt);
                if (intError > _intensityDifferenceMax)
                {
                    intError = _intensityDifferenceMax;
                }
                //penalize if the observed intensity is lower than the theoretical one
                if (obsInt < theorInt)
                {
                    // Example: theoretical intensities [100, 50] and observed [80, 60] scale to
                    // [1, 0.5] and [0.8, 0.6]. The errors are 0.2, doubled to 0.4 because observed
                    // is lower, and 0.1, giving sqrt((0.16 + 0.01) / 2) ≈ 0.292.
                    intError *= _intensityObservedLowerPenalty;
                }
                totalIntensityError += (intError * intError);
            }
            return Math.Sqrt(totalIntensityError / theoretical.Length);
        }

        private double? ScoreMissingPeaks(IMzSpectrum theoretical, IMzSpectrum observed)
        {
            var totalLeftOut = 0;
            var maxConsecutiveLeftOut = 0;
            var curConstectiveLeftOut = 0;
            foreach (var intensity in observed.GetIntensity())
            {
                // Negative intensities are the masked peaks, and they are neither counted nor
                // allowed to break a run. A positive intensity extends the current run; zero
                // counts as missing and ends the run.
                if (intensity < 0) continue;
                if (intensity > 0)
                {
                    curConstectiveLeftOut++;
                }
                else
                {
                    totalLeftOut++;
                    if (curConstectiveLeftOut > maxConsecutiveLeftOut)
                    {
                        maxConsecutiveLeftOut = curConstectiveLeftOut;
                    }
                    curConstectiveLeftOut = 0;
                }
            }
            // The final run is closed here, because it can end without a zero after it.
            if (curConstectiveLeftOut > maxConsecutiveLeftOut)
            {
                maxConsecutiveLeftOut = curConstectiveLeftOut;
            }

            if (totalLeftOut == 0)
            {
                return totalLeftOut;
            }
            // Example: 3 theoretical peaks with 2 zeros leaves 1 present, which is fewer than 2,
            // so the envelope is rejected. The length here includes masked peaks.
            if (theoretical.Length - totalLeftOut < _requiredPeakCount)
            {
                return null;
            }
            // Example: observed [10, 0, 10, 10, 10] has 1 missing and a longest run of 3, against
            // 5 - 3 = 2 required. It passes and returns 1.
            if (totalLeftOut > _maxAllowedMissingPeaks || maxConsecutiveLeftOut < _requiredConsecutivePeaksFunc(observed.Length))
            {
                return null;
            }
            return totalLeftOut;
        }
    }
}
