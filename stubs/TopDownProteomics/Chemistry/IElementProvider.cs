// Stand-in for the TopDownProteomics library (outside proteomics library, not served here): written from its callers in this tree.
using System;
using System.Collections.Generic;

namespace TopDownProteomics.Chemistry
{
    /// <summary>
    /// Looks elements up by atomic number or symbol. A fixed isotope number asks for the element
    /// reduced to that one isotope (for example 13 for carbon-13).
    /// </summary>
    public interface IElementProvider
    {
        IElement GetElement(int atomicNumber, int? fixedIsotopeNumber = null);
        IElement GetElement(ReadOnlySpan<char> symbol, int? fixedIsotopeNumber = null);
        IEnumerable<IElement> GetElements();
    }
}
