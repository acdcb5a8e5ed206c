/*
 * Exception raised when no chromatogram of the requested trace type exists.
 */
using TopDown;

namespace TopDown.IO.Mzml;

public class NoMzmlChromatogramException : TopDownException
{
    public NoMzmlChromatogramException(ChromatogramTraceType traceType) : base($"No chromatogram of type {traceType} was found.")
    {
    }
}
