#nullable enable
namespace TopDown;

/// <summary>
/// A protein feature that cannot apply to its sequence, e.g. indexes outside it.
/// </summary>
public class InvalidFeatureException : TopDownException
{
    public InvalidFeatureException(string message) : base(message)
    {
    }
}
