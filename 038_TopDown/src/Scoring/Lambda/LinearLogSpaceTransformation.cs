/*
 * Maps a likelihood between minLikelihood and maxLikelihood onto the range from _valAtMin to
 * _valAtMax in negative-log10 space, clamping values outside that range to the nearest end.
 */
using Quadruple;
using TopDown.Interfaces;
using TopDown.Results;
using TopDown.Search;
using TopDown.Tools;

namespace TopDown.Scoring.Lambda
{
    public class LinearLogSpaceTransformation : ILikelihoodTransformation
    {
        private readonly Quad _valAtMin;
        private readonly Quad _valAtMax;

        public LinearLogSpaceTransformation(Quad valAtMin, Quad valAtMax)
        {
            _valAtMin = valAtMin;
            _valAtMax = valAtMax;
        }

        public Quad Transform(Quad likelihood, Quad minLikelihood, Quad maxLikelihood, ILambdaModel lambdaModel, ILambdaModelTarget lambdaModelTarget, IHit hit, ICandidateProteoform candidateProteoform, ITolerance tolerance)
        {
            if (likelihood <= minLikelihood)
                return _valAtMin;
            if (likelihood >= maxLikelihood)
                return _valAtMax;

            // The two points (-log10 min, -log10 _valAtMin) and (-log10 max, -log10 _valAtMax) go
            // to LinearInterpolationToFindY, which is evaluated at -log10 likelihood; the result
            // is turned back into a likelihood with 10^-y.
            return Quad.Pow(10L, -MathUtility.LinearInterpolationToFindY(-minLikelihood.Log(10L), -_valAtMin.Log(10L), -maxLikelihood.Log(10L), -_valAtMax.Log(10L)).Invoke(-likelihood.Log(10L)), out var _);
        }

        public Quad WorstLikelihood => _valAtMin;
    }
}
