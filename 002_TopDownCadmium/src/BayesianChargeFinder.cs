/*
 * Scores a slope against each charge in the data, normalizes those scores into a distribution over
 * the charges, and picks the best result from it.
 */
using TopDown.Tools;

namespace TopDown.Cadmium;
public class BayesianChargeFinder(IChargeData chargeEmpiricalData) : IChargeFinder
{

    private IChargeData _chargeEmpiricalData = chargeEmpiricalData;

    public IChargeFinderResultSet FindCharge(double slope)
    {
        var sumOfScores = 0d;
        IList<IChargeFinderResult> chargeFinderResults = new List<IChargeFinderResult>();
        foreach (var item in _chargeEmpiricalData.SingleChargeDatas)
        {
            var score = item.GetScoreForSlope(slope);
            chargeFinderResults.Add(new ChargeFinderResult(item.Charge, score));
            sumOfScores += score;
        }
        // Each score is divided by the total so that all scores sum to one: raw scores 0.2 and 0.6
        // become 0.25 and 0.75.
        foreach (var item in chargeFinderResults)
        {
            (item as ChargeFinderResult).NormalizeScoreToSum(sumOfScores);
        }
        return new ChargeFinderResultSet(chargeFinderResults);
    }

    /// <summary>
    /// A group of slopes is scored at its mean slope.
    /// </summary>
    public IChargeFinderResultSet FindCharge(ICollection<double> slopes) => FindCharge(slopes.Average());
}
