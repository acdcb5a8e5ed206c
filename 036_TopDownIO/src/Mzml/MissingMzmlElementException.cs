namespace TopDown.IO.Mzml;

/// <summary>
/// Thrown when a spectrum lacks a required element, given by its description or by the CV
/// accessions of which one was expected.
/// </summary>
public class MissingMzmlElementException : TopDownException
{
    public MissingMzmlElementException(params string[] elements) : base("mzML element missing: " + string.Join(" or ", elements))
    {
        Elements = elements;
    }

    public string[] Elements { get; }
}
