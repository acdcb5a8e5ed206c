/*
 * Passes a likelihood through unchanged except for a floor: values below the worst likelihood
 * given to the constructor are raised to it. The min, max, model, target, hit, proteoform and
 * tolerance arguments are ignored.
 */
using Quadruple;
using TopDown.Interfaces;
using TopDown.Search;

namespace TopDown.Scoring.Lambda
    {
    public class IdentityTransformation : ILikelihoodTransformation
        {
        private Quad _worstLikelihood;
        
        public IdentityTransformation(Quad worstLikelihood)
            {
                _worstLikelihood = worstLikelihood;
            }

        public Quad Transform(Quad likelihood, Quad minLikelihood, Quad maxLikelihood, ILambdaModel lambdaModel, ILambdaModelTarget targetInfo, IHit hit, ICandidateProteoform candidateProteoform, ITolerance tolerance)
            {
            if (likelihood < _worstLikelihood) return _worstLikelihood;

            return likelihood;
            }

        public Quad WorstLikelihood
            {
            get { return _worstLikelihood; }
            }
        }
    }
