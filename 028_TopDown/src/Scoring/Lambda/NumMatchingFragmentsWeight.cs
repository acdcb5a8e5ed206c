/*
 * Turns a PScore into a weight: the ratio of the perfect score to the score for the given fragment
 * count, raised to _exponentWeight. Any result below 1e-100 is replaced by that floor.
 */
using Quadruple;
using TopDown.Results;
using TopDown.Scoring.Lambda;
using TopDown.Search;

namespace TopDown.Scoring.Lambda
{
    public class NumMatchingFragmentsWeight : ILambdaWeight
    {
        private readonly double _exponentWeight;
        private Quad _worstWeight = (Quad)1e-100;

        public NumMatchingFragmentsWeight(double exponentWeight)
        {
            _exponentWeight = exponentWeight;
        }

        public Quad WorstWeight { get { return _worstWeight; } }

        public Quad CalculateWeight(MatcherTargetInfo targetInfo, FragmentCoverage hit)
        {
            // The hit's TotalTheoreticalIons value is the count passed to GetWeight.
            return GetWeight(targetInfo.PScore, hit.TotalTheoreticalIons);
        }

        public Quad GetWeight(PScore pScore, int matchingFragments)
        {
            double max = pScore.GetPerfectScore();
            double pscore = pScore.Calculate(matchingFragments);
            Quad weight = Quad.Pow((Quad)(max / pscore), _exponentWeight);

            // For example, a ratio of 1e-40 with exponent 3 gives 1e-120, which is below the
            // floor, so 1e-100 is returned. A ratio of 0.01 with exponent 2 gives 1e-4, which is
            // returned as is.
            if (weight < _worstWeight)
                return _worstWeight;

            return weight;
        }
    }
}
