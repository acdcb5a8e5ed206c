/*
 * Finds charge candidates from a single slope or from a collection of slopes.
 */
namespace TopDown.Cadmium;

public interface IChargeFinder
{
    IChargeFinderResultSet FindCharge(double slope);
    IChargeFinderResultSet FindCharge(ICollection<double> slopes);
}
