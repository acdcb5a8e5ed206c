using Quadruple;
using TopDown.Search;

namespace TopDown.Scoring.Lambda
{
    /// <summary>
    /// Maps a likelihood that lies between a minimum and a maximum onto the scale the Lambda model
    /// combines.
    /// </summary>
    public interface ILikelihoodTransformation
    {
        Quad Transform(Quad likelihood, Quad minLikelihood, Quad maxLikelihood, ILambdaModel lambdaModel,
            ILambdaModelTarget lambdaModelTarget, IHit hit, ICandidateProteoform candidateProteoform, ITolerance tolerance);

        Quad WorstLikelihood { get; }
    }
}
