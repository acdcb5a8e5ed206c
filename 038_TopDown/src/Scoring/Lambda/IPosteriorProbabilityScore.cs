using Quadruple;

namespace TopDown.Scoring.Lambda
{
    /// <summary>
    /// Sums the likelihoods of all candidates of a target, each times its prior, and turns one
    /// likelihood into a posterior probability against that sum. The prior defaults to 1 (all
    /// candidates equally likely).
    /// </summary>
    public interface IPosteriorProbabilityScore
    {
        Quad TotalPriorWeight { get; }

        Quad MarginalLikelihood { get; }

        void AggregateMarginalLikelihoodAndPrior(Quad likelihood, Quad prior);

        void RemoveFromAggregate(Quad likelihood, double prior = 1);

        Quad ComputePostProbability(Quad likelihood, double prior = 1);

        Quad ComputeOneMinusPostProb(Quad likelihood, double prior = 1);

        /// <summary>
        /// The posterior over the candidate's share of the total prior weight.
        /// </summary>
        Quad CalculateLambda(Quad posteriorProbability, double priorWeight);
    }
}
