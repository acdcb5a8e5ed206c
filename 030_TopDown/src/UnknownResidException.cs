/*
 * Exception for an unrecognized residue that passes its message straight to the base type.
 */
using TopDown.Biochemistry;

#nullable enable

namespace TopDown;

public class UnknownResidException : TopDownException
{
    public UnknownResidException(string message) : base(message) { }
}
