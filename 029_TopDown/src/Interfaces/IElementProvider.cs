/*
 * Looks up elements by atomic number or by symbol, and lists the elements offered.
 */
using System.Collections.Generic;

namespace TopDown.Interfaces
{
    public interface IElementProvider
    {
        IElement GetElement(int atomicNumber);
        IElement GetElement(string symbol);
        IEnumerable<IElement> GetElements();
    }
}
