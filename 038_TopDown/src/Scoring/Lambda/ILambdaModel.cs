using System;
using Quadruple;
using TopDown.Interfaces;
using TopDown.Search;

namespace TopDown.Scoring.Lambda
{
    /// <summary>
    /// The whole Lambda scoring model: precursor and fragment models, noise, weights, and the
    /// likelihood and C-score of a hit.
    /// </summary>
    public interface ILambdaModel : IPrecursorModel, ISingleFragmentModel, IOmegaNoiseCalculator, ILambdaWeight
    {
        Version Version { get; }

        Quad CalculateAndAggregateLikelihood(ILambdaModelTarget lambdaModelTarget, IHit hit, ICandidateProteoform candidateProteoform,
            int startIndex, int endIndex, ITolerance fragmentTolerance, IPosteriorProbabilityScore posteriorProbabilityScore);

        double CalculateCScore(Quad oneMinusPostProbability);
    }
}
