#nullable enable
namespace TopDown;

/// <summary>
/// A sequence that does not fit what its features say about it, e.g. a disulfide bond not
/// between two cysteines.
/// </summary>
public class InvalidSequenceException : TopDownException
{
    public InvalidSequenceException(string message) : base(message)
    {
    }
}
