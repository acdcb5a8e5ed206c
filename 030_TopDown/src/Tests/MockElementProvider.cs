using System.Linq;
using TopDownProteomics.Chemistry;

namespace TopDown.Tests
{
    /// <summary>
    /// Element helpers for providers that build elements in memory.
    /// </summary>
    public class MockElementProvider
    {
        /// <summary>
        /// An element made of one isotope only, named by its mass number (protons plus neutrons),
        /// e.g. 13 for carbon-13. Its monoisotopic and average masses are both that isotope's mass.
        /// </summary>
        public static IElement CreateFixedIsotopeElement(IElement element, int fixedIsotopeNumber)
        {
            IIsotope isotope = element.Isotopes.FirstOrDefault(x => element.AtomicNumber + x.NeutronCount == fixedIsotopeNumber)
                ?? throw new TopDownException($"Isotope {fixedIsotopeNumber} of element {element.Symbol} not found.");

            return new Element(element.AtomicNumber, element.Symbol, element.Name, new IIsotope[] { new Isotope(isotope.AtomicMass, isotope.NeutronCount, 1.0) });
        }
    }
}
