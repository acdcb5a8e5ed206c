/*
 * Weights a hit by how well the order of its theoretical match scores agrees with the order of the
 * observed peak intensities. Both lists are turned into ranks, and the ranks are correlated. The
 * result is floored at 1e-300, so the weight is never zero or negative.
 */
namespace TopDown.Scoring.Lambda
{
    using Quadruple;
    using Results;
    using Search;
    using System.Collections.Generic;
    using System.Linq;
    using Tools;

    public partial class FragmentIntensityWeight : ILambdaWeight
    {
        private const double MinimumAllowedValue = 1e-300;

        public Quad CalculateWeight(MatcherTargetInfo targetInfo, FragmentCoverage hit)
        {
            double result;

            // If there are 0 or 1 matches there is no correlation coefficient to be calculated.
            if (hit.MatchingFragmentsCount < 2)
            {
                result = 0;
            }
            else
            {
                // Both lists are built from this one flattened list, so index i pairs a match's
                // score with its own peak intensity.
                List<ObservedIonMatch> matches = hit.MatchingFragments.SelectMany(f => f.Matches).ToList();
                IList<double> theoreticalWeights = matches.Select(m => m.Score).ToList();
                List<double> observedWeights = matches.Select(m => m.MatchingFragment.Intensity).ToList();

                IList<double> theoreticalWeightRanks = theoreticalWeights.GetRanks();
                IList<double> observedWeightRanks = observedWeights.GetRanks();

                result = theoreticalWeightRanks.CorrelationCoefficient(observedWeightRanks);
            }

            // A zero or negative correlation, for example −0.4, is raised to the floor.
            if (result < MinimumAllowedValue)
                result = MinimumAllowedValue;

            return result;
        }
    }
}
