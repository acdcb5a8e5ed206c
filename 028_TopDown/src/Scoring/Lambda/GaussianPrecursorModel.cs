/*
 * Scores a precursor mass error with a Gaussian curve scaled so that an exact match scores 1. The
 * standard normal density of the z-score is multiplied by √(2π), which gives exp(−z²/2), and the
 * result is floored at the minimum likelihood. A missing observed mass also scores 1.
 */
namespace TopDown.Scoring.Lambda
{
    using MathNet.Numerics.Distributions;
    using Quadruple;
    using System;
    using TopDown.Interfaces;

    public class GaussianPrecursorModel: IPrecursorModel
    {
        private readonly Normal _distribution;
        private readonly Quad _minimumLikelihood;
        private readonly double _scalar;
        private readonly double _standardDeviation;

        public GaussianPrecursorModel
            (
                double standardDeviation,
                Quad minimumLikelihood
            )
        {
            _standardDeviation = standardDeviation;
            _minimumLikelihood = minimumLikelihood;

            _scalar = Math.Sqrt(2 * Math.PI);
            _distribution = new Normal();
        }

        public Quad WorstPrecursorLikelihood => _minimumLikelihood;

        public Quad BestPrecursorLikelihood => 1;

        public Quad GetPrecursorLikelihoodAtMass(double theoreticalMass, double? observedMass)
        {
            if (observedMass == null) return 1;

            if (theoreticalMass == observedMass.Value) return 1;

            // For example, a standard deviation of 0.5 and an error of 1.0 give z = 2 and a
            // likelihood of exp(−2) ≈ 0.135; the sign of the error does not matter.
            double zScore = (observedMass.Value - theoreticalMass) / _standardDeviation;
            double odds = _distribution.Density(zScore) * _scalar;

            if (odds < _minimumLikelihood)
                return _minimumLikelihood;

            return odds;
        }
    }
}
