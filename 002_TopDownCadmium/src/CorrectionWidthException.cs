/*
 * Exception with a fixed message saying that a correction width is too wide for the input array.
 */
namespace TopDown.Cadmium
{
    public class CorrectionWidthException : System.Exception
    {
        public override string Message => "correction width is too wide for the input array";
    }
}
