/*
 * Exception carrying a caller-supplied message about an invalid instrument file name.
 */
#nullable enable
namespace TopDown;

public class InvalidInstrumentFileNameException : TopDownException
{
    public InvalidInstrumentFileNameException(string message) : base(message)
    {
    }
}
