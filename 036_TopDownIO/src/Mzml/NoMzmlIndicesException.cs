/*
 * Exception for an mzML file that lacks indices.
 */
namespace TopDown.IO.Mzml;

public class NoMzmlIndicesException : TopDownException
{
    public NoMzmlIndicesException() : base("mzML file is missing indices.")
    {
    }
}
