// Stand-in for the TopDownProteomics library (outside proteomics library, not served here): written from its callers in this tree.
using System;

namespace TopDownProteomics.ProForma
{
    /// <summary>Thrown for text that is not valid ProForma.</summary>
    public class ProFormaParseException : Exception
    {
        public ProFormaParseException(string message) : base(message)
        {
        }
    }
}
