/*
 * One charge candidate with its score and mass.
 */
namespace TopDown.Cadmium;

public interface IChargeFinderResult
{
    int Charge { get; }
    double Score { get; }
    double Mass { get; }
}
