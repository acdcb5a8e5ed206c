/*
 * Creates binners by passing minimum mass, maximum mass and cutoff sigma to a supplied delegate,
 * so the caller's closure fixes the binner type and its spacing.
 */
namespace TopDown.Cadmium.Kernel;

public class BinnerFactory : IBinnerFactory
{
    private readonly Func<double, double, double, IBinner> _creationFunc;

    public BinnerFactory(Func<double, double, double, IBinner> creationFunc)
    {
        _creationFunc = creationFunc;
    }

    public IBinner Create(double minimum, double maximum, double cutOffSigma)
    {
        return _creationFunc.Invoke(minimum, maximum, cutOffSigma);
    }
}
