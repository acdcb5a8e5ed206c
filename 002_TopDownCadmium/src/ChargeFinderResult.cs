/*
 * Holds one candidate charge with its score and an optional mass. The score is fixed at
 * construction, except for division by a total in NormalizeScoreToSum.
 */
namespace TopDown.Cadmium;
public class ChargeFinderResult : IChargeFinderResult
{
    public ChargeFinderResult(int charge, double score)
    {
        Charge = charge;
        Score = score;
    }

    public ChargeFinderResult(int charge, double score, double mass)
    {
        Charge = charge;
        Score = score;
        Mass = mass;
    }
    public int Charge { get; }
    public double Score { get; private set; }
    public double Mass { get; set; }

    public void NormalizeScoreToSum(double sum)
    {
        Score /= sum;
    }

}
