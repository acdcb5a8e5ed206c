using Quadruple;
using TopDown.Search;
using TopDown.Tools;

namespace TopDown.Scoring.Lambda
    {
    public partial class FragmentIntensityWeight : ILambdaWeight
        {
        /// <summary>
        /// A floor of 1e-300 that is tiny but not zero, so later products and logs stay finite.
        /// </summary>
        public Quad WorstWeight
            {
            get { return (Quad)1e-300; }
            }

        /// <summary>
        /// The rank correlation between the matches' predicted scores and the observed fragment
        /// intensities, floored at WorstWeight.
        /// </summary>
        public Quad CalculateWeight(ILambdaModelTarget lambdaModelTarget, IHit hit)
            {
            double result;

            // With 0 or 1 matches there is no correlation coefficient to calculate.
            if (hit.MatchedTheoreticalFragmentsCount < 2)
                {
                result = 0;
                }
            else
                {
                List<Results.ObservedIonMatch> matches = hit.MatchedTheoreticalFragments.SelectMany(f => f.Matches).OfType<Results.ObservedIonMatch>().ToList();
                IList<double> theoreticalWeightRanks = matches.Select(m => m.Score).ToList().GetRanks();
                IList<double> observedWeightRanks = matches.Select(m => m.MatchingFragment.Intensity).ToList().GetRanks();

                result = theoreticalWeightRanks.CorrelationCoefficient(observedWeightRanks);
                }

            if (result < 1e-300)
                result = 1e-300;

            return result;
            }
        }
    }
