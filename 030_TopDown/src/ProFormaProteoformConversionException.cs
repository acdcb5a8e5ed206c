/*
 * Exception for ProForma conversion failures; one constructor builds its message from the term's
 * written string, and the other takes any message.
 */
using TopDownProteomics.ProForma;
using TopDown.Tools;

#nullable enable
namespace TopDown;

public class ProFormaProteoformConversionException : TopDownException
{
    public ProFormaProteoformConversionException(ProFormaTerm proForma) : base($"Error parsing ProForma: {proForma.WriteString()}")
    {
    }
    public ProFormaProteoformConversionException(string message) : base(message)
    {
    }
}
