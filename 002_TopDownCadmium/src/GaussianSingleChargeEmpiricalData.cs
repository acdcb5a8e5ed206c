/*
 * Scores a slope against a normal distribution with a fixed mean and standard deviation for one
 * charge. The score is the tail probability of the slope's distance from the mean.
 */
using MathNet.Numerics.Distributions;
using MathNet.Numerics;
using TopDown.Tools;

namespace TopDown.Cadmium
{
    public class GaussianSingleChargeEmpiricalData : ISingleChargeData
    {
        public GaussianSingleChargeEmpiricalData(int charge, double mean, double standardDeviation)
        {
            _mean = mean;
            _standardDeviation = standardDeviation;
            Charge = charge;
        }

        private double _mean;
        private double _standardDeviation;

        public int Charge { get; }
        public double Mean => _mean;
        public double StandardDeviation => _standardDeviation;

        /// <summary>
        /// Uses the one-sided score, so its maximum is 0.5 rather than 1.
        /// </summary>
        public double GetScoreForSlope(double slope)
        {
            return OneSidedTest(slope);
        }

        /// <summary>
        /// Returns a score signifying how large the leading slope is from the center.
        /// 1 signifies exactly the center (Mean).
        /// </summary>
        public double TwoSidedTest(double slope)
        {
            return 2 * OneSidedTest(slope);
        }

        public double OneSidedTest(double slope)
        {
            // The z-score is folded to be non-positive, so the lower-tail CDF gives the tail
            // beyond the slope on its own side: a value in (0, 0.5] that peaks at 0.5 on the mean.
            // Example: mean 100, deviation 10 and slope 120 give z = -2 and a score of about
            // 0.023.
            var normalizedZ = (slope - _mean) / (_standardDeviation);
            if (normalizedZ > 0)
            {
                normalizedZ = -normalizedZ;
            }

            return Normal.CDF(0, 1, normalizedZ);
        }
    }
}
