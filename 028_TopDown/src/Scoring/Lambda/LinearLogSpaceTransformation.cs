/*
 * Maps a raw likelihood onto a range bounded by two configured values, working in negative base-10
 * log space. Likelihoods at or beyond the given bounds are clamped to the matching configured
 * value. Any other likelihood has -log10 passed through a function built from the two endpoint
 * pairs, and the result y is converted back as 10^-y.
 */
namespace TopDown.Scoring.Lambda
{
    using Quadruple;
    using TopDown.Interfaces;
    using TopDown.Results;
    using TopDown.Search;
    using TopDown.Tools;

    public class LinearLogSpaceTransformation : ILikelihoodTransformation
    {
        private readonly Quad _valAtMin;
        private readonly Quad _valAtMax;

        public LinearLogSpaceTransformation(Quad valAtMin, Quad valAtMax)
        {
            _valAtMin = valAtMin;
            _valAtMax = valAtMax;
        }

        public Quad Transform(Quad likelihood,
                                   Quad minLikelihood,
                                   Quad maxLikelihood,
                                   ILambdaModel lambdaModel,
                                   MatcherTargetInfo targetInfo,
                                   Hit hit,
                                   ICandidateProteoform candidateProteoform,
                                   Tolerance tolerance)
        {
            // The clamp runs first, so Log is only applied between the bounds. If minLikelihood >=
            // maxLikelihood, every input is caught by one of the two checks.
            if (likelihood <= minLikelihood)
            {
                return _valAtMin;
            }
            if (likelihood >= maxLikelihood)
            {
                return _valAtMax;
            }

            var interpolate = MathUtility.LinearInterpolationToFindY(
                -MathUtility.Log(minLikelihood, (Quad)10L),
                -MathUtility.Log(_valAtMin, (Quad)10L),
                -MathUtility.Log(maxLikelihood, (Quad)10L),
                -MathUtility.Log(_valAtMax, (Quad)10L));
            var transformedLikelihood = interpolate(-MathUtility.Log(likelihood, (Quad)10L));
            return Quad.Pow((Quad)10L, -transformedLikelihood);
        }

        /// <summary>
        /// Equals the value returned for any likelihood at or below minLikelihood.
        /// </summary>
        public Quad WorstLikelihood
        {
            get
            {
                return _valAtMin;
            }
        }
    }
}
