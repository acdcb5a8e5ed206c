/*
 * Creates a binner spanning a minimum–maximum range with a sigma cutoff.
 */
namespace TopDown.Cadmium.Kernel;

public interface IBinnerFactory
{
    IBinner Create(double minimum, double maximum, double cutOffSigma);
}
