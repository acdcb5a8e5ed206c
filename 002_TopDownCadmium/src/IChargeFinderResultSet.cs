/*
 * All charge candidates for a query, plus the best one.
 */
namespace TopDown.Cadmium;

public interface IChargeFinderResultSet
{
    IChargeFinderResult BestResult { get; }
    IList<IChargeFinderResult> Results { get; }
}
