/*
 * Keeps a running marginal likelihood, the sum of likelihood × prior over the candidates added,
 * together with the total of their priors. Posterior probabilities and a lambda ratio are derived
 * from these two totals. Adds and removals both pass through one locked Aggregate step, so the two
 * sums change together.
 */
using Quadruple;
using TopDown.Tools;

namespace TopDown.Scoring.Lambda
{
    public class PosteriorProbabilityScore : IPosteriorProbabilityScore
    {
        private Quad _totalPriorWeight;
        private QuadSummer _quadSummer;
        public PosteriorProbabilityScore()
        {
            _totalPriorWeight = Quad.Zero;
            _quadSummer = new QuadSummer();
        }
        public Quad TotalPriorWeight => _totalPriorWeight;
        public Quad MarginalLikelihood => _quadSummer.GetSum();
        private readonly object padlock = new object();
        public void AggregateMarginalLikelihoodAndPrior(Quad likelihood, Quad prior)
        {
            var likelihoodTimesPrior = likelihood * prior;
            Aggregate(likelihoodTimesPrior, prior);
        }
        private void Aggregate(Quad likelihoodTimesPrior, Quad prior)
        {
            lock (padlock)
            {
                _quadSummer.Add(likelihoodTimesPrior);
                _totalPriorWeight = _totalPriorWeight + prior;
            }
        }
        /// <summary>
        /// Passes the negated product and the negated prior through the same locked step, which
        /// cancels a matching earlier add in both totals.
        /// </summary>
        public void RemoveFromAggregate(Quad likelihood, double prior)
        {
            var likelihoodTimesPrior = likelihood * (Quad)prior;
            Aggregate(-likelihoodTimesPrior, (Quad)(-prior));
        }
        public Quad ComputePostProbability(Quad likelihood, double prior)
        {
            return CalculatePostProbability(likelihood, prior, _quadSummer.GetSum());
        }
        /// <summary>
        /// Example: likelihood 2, prior 0.25 and marginal 4 give 2 × 0.25 / 4 = 0.125.
        /// </summary>
        public Quad CalculatePostProbability(Quad likelihood, double prior, Quad marginalLikelihood)
            => likelihood * (Quad)prior / marginalLikelihood;
        public Quad ComputeOneMinusPostProb(Quad likelihood, double prior)
        {
            // Takes the summer's sum minus this candidate's likelihood × prior as the numerator,
            // rather than subtracting the posterior from 1.
            return _quadSummer.GetSumMinusValue(likelihood * (Quad)prior) / _quadSummer.GetSum();
        }
        private Quad CalculateOneMinusPostProb(Quad likelihood, double prior, Quad marginalLikelihood)
            => 1 - CalculatePostProbability(likelihood, prior, marginalLikelihood);
        /// <summary>
        /// Divides the posterior by the prior's share of the total prior weight. Example: posterior
        /// 0.5, prior 2 and total 10 give 0.5 / (2 / 10) = 2.5.
        /// </summary>
        public Quad CalculateLambda(Quad posteriorProbability, double priorWeight)
            => posteriorProbability / ((Quad)priorWeight / _totalPriorWeight);
    }
}
