// Stand-in for the TopDownProteomics library (outside proteomics library, not served here): written from its callers in this tree.
using System;
using System.Collections.Generic;
using System.Linq;

namespace TopDownProteomics.Chemistry
{
    /// <summary>
    /// An element provider over the elements it is given, looked up by atomic number or symbol. A
    /// fixed isotope number (protons plus neutrons, e.g. 13 for carbon-13) gives an element made of
    /// that one isotope.
    /// </summary>
    public class InMemoryElementProvider : IElementProvider
    {
        private readonly Dictionary<int, IElement> _byNumber = new Dictionary<int, IElement>();
        private readonly Dictionary<string, IElement> _bySymbol = new Dictionary<string, IElement>();

        public InMemoryElementProvider(IEnumerable<IElement> elements)
        {
            foreach (var element in elements)
            {
                _byNumber[element.AtomicNumber] = element;
                _bySymbol[element.Symbol] = element;
            }
        }

        public IElement GetElement(int atomicNumber, int? fixedIsotopeNumber = null)
        {
            if (!_byNumber.TryGetValue(atomicNumber, out var element))
                throw new KeyNotFoundException($"Element {atomicNumber} not found.");

            return fixedIsotopeNumber == null ? element : FixedIsotope(element, fixedIsotopeNumber.Value);
        }

        public IElement GetElement(ReadOnlySpan<char> symbol, int? fixedIsotopeNumber = null)
        {
            if (!_bySymbol.TryGetValue(symbol.ToString(), out var element))
                throw new KeyNotFoundException($"Element {symbol.ToString()} not found.");

            return fixedIsotopeNumber == null ? element : FixedIsotope(element, fixedIsotopeNumber.Value);
        }

        public IEnumerable<IElement> GetElements() => _byNumber.Values;

        private static IElement FixedIsotope(IElement element, int fixedIsotopeNumber)
        {
            var isotope = element.Isotopes.FirstOrDefault(x => element.AtomicNumber + x.NeutronCount == fixedIsotopeNumber)
                ?? throw new KeyNotFoundException($"Isotope {fixedIsotopeNumber} of element {element.Symbol} not found.");
            return new Element(element.AtomicNumber, element.Symbol, element.Name, new[] { new Isotope(isotope.AtomicMass, isotope.NeutronCount, 1.0) });
        }
    }
}
