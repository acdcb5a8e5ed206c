/*
 * Passes the likelihood through unchanged, except that values below the worst likelihood given at
 * construction are raised to it; every other argument is ignored.
 */
namespace TopDown.Scoring.Lambda
{
    using Interfaces;
    using Quadruple;
    using Results;
    using Search;

    public class IdentityTransformation : ILikelihoodTransformation
    {
        Quad _worstLikelihood;

        public IdentityTransformation(Quad worstLikelihood)
        {
            _worstLikelihood = worstLikelihood;
        }

        public Quad Transform(Quad likelihood, Quad minLikelihood, Quad maxLikelihood, ILambdaModel lambdaModel, MatcherTargetInfo targetInfo, Hit hit, ICandidateProteoform candidateProteoform, Tolerance tolerance)
        {
            if (likelihood < _worstLikelihood)
                return _worstLikelihood;

            return likelihood;
        }

        public Quad WorstLikelihood => _worstLikelihood;
    }
}
