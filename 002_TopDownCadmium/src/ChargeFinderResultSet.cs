/*
 * Bundles all candidate charge results with a best result. The best result is either passed in or
 * chosen by FirstWithMax over the results' scores.
 */
using TopDown.SpectralProcessing;
using TopDown.Tools;

namespace TopDown.Cadmium;
public class ChargeFinderResultSet : IChargeFinderResultSet
{
    public ChargeFinderResultSet(IList<IChargeFinderResult> results)
    {
        Results = results;
        BestResult = results.FirstWithMax(r => r.Score);
    }
    public ChargeFinderResultSet(IChargeFinderResult bestResult, IList<IChargeFinderResult> results)
    {
        BestResult = bestResult;
        Results = results;
    }
    public IChargeFinderResult BestResult { get; }
    public IList<IChargeFinderResult> Results { get; }
}
