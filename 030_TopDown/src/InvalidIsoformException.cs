/*
 * Exception that keeps the rejected protein isoform in its Isoform property so that callers can
 * inspect it.
 */
using TopDown.Proteomics;

#nullable enable
namespace TopDown;

public class InvalidIsoformException : TopDownException
{
    public InvalidIsoformException(IProteinIsoform isoform)
    {
        Isoform = isoform;
    }

    public IProteinIsoform Isoform { get; private set; }
}
