/*
 * Tracks a normal estimate of a mean and folds in normal observations, either in place or into a
 * new model. The two scores give the chance that a value falls at or below zero, either for this
 * distribution or for its difference from a prior.
 */
using MathNet.Numerics.Distributions;
using System;

namespace TopDown.Search.Scoring.Bayes
{
    public class NormalNormalBayesModel
    {
        private double _mean;
        private double _stdev;
        private double _variance;
        public double Mean => _mean;
        public double StDev => _stdev;

        public NormalNormalBayesModel(double mean, double stdev)
        {
            _mean = mean;
            _stdev = stdev;
            _variance = stdev * stdev;
        }

        public void Update(double observedMean, double observedStdev)
        {
            var observedVariance = observedStdev * observedStdev;
            // Each mean is weighted by the other's variance, so the tighter value wins. For
            // example, prior 0 with variance 1 and observation 10 with variance 4 give (4*0 +
            // 1*10)/5 = 2. The tighter prior pulls the result toward 0.
            var mean = (observedVariance * _mean + _variance * observedMean) / (_variance + observedVariance);
            // The variance is the product over the sum, so 1 and 4 give 0.8; it is below both
            // inputs, and zero if either is zero.
            var variance = _variance * observedVariance / (_variance + observedVariance);

            _mean = mean;
            _variance = variance;
            _stdev = Math.Sqrt(variance);
        }

        /// <summary>
        /// Uses the same formulas as Update, but this instance stays unchanged.
        /// </summary>
        public NormalNormalBayesModel GetUpdatedModel(double observedMean, double observedStdev)
        {
            var observedVariance = observedStdev * observedStdev;
            var mean = (observedVariance * _mean + _variance * observedMean) / (_variance + observedVariance);
            var variance = _variance * observedVariance / (_variance + observedVariance);
            return new NormalNormalBayesModel(mean, Math.Sqrt(variance));
        }

        /// <summary>
        /// Independent variances add, so this is the chance that this value is at or below the
        /// prior's.
        /// </summary>
        public double CalculateScore(NormalNormalBayesModel prior)
        {
            var distribution = new Normal(_mean - prior._mean, Math.Sqrt(_variance + prior._variance));
            return distribution.CumulativeDistribution(0);
        }

        public double CalculateScore()
        {
            var distribution = new Normal(_mean, _stdev);
            return distribution.CumulativeDistribution(0);
        }

        public Normal GetDistribution()
        {
            var distribution = new Normal(_mean, _stdev);
            return distribution;
        }

        /// <summary>
        /// Builds the same difference distribution as CalculateScore(prior), so calling
        /// CalculateScore() on the result gives that score.
        /// </summary>
        public NormalNormalBayesModel GetDifferenceFromPriorDistribution(NormalNormalBayesModel prior)
        {
            return new NormalNormalBayesModel(_mean - prior._mean, Math.Sqrt(_variance + prior._variance));
        }
    }
}
