using Quadruple;
using TopDown.Search;

namespace TopDown.Scoring.Lambda
{
    /// <summary>
    /// A factor on a hit's likelihood, between WorstWeight and 1.
    /// </summary>
    public interface ILambdaWeight
    {
        Quad WorstWeight { get; }

        Quad CalculateWeight(ILambdaModelTarget lambdaModelTarget, IHit hit);
    }
}
