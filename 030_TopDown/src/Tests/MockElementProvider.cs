/*
 * Serves element lookups by atomic number or by symbol from an in-memory table that the
 * constructor builds once. The constructor fills the dictionary through Create, which works out
 * each isotope's neutron count from its mass. Both GetElement overloads either return the stored
 * element or pass it to CreateFixedIsotopeElement, which builds a new element holding a single
 * isotope. An unknown element or isotope throws TopDownException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TopDownProteomics.Chemistry;

namespace TopDown.Tests
{
    /// <summary>
    /// Element provider built from a fixed table in code (the elements of proteins, their common
    /// adducts and metals), so no database or file is needed. Isotope masses and abundances are the
    /// standard values.
    /// </summary>
    public class MockElementProvider : IElementProvider
    {
        /// <summary>
        /// Keyed by atomic number; only the constructor writes it, and every other member only
        /// reads it.
        /// </summary>
        private readonly Dictionary<int, IElement> _elements;

        public MockElementProvider()
        {
            // Each tuple is (isotope mass, natural abundance); Create turns every tuple into one
            // isotope of the element.
            _elements = new Dictionary<int, IElement>
            {
                [1] = Create(1, "H", "Hydrogen", (1.00782503207, 0.999885), (2.0141017778, 0.000115)),
                [6] = Create(6, "C", "Carbon", (12.0, 0.9893), (13.0033548378, 0.0107)),
                [7] = Create(7, "N", "Nitrogen", (14.0030740048, 0.99636), (15.0001088982, 0.00364)),
                [8] = Create(8, "O", "Oxygen", (15.99491461956, 0.99757), (16.99913170, 0.00038), (17.9991610, 0.00205)),
                [9] = Create(9, "F", "Fluorine", (18.99840322, 1.0)),
                [11] = Create(11, "Na", "Sodium", (22.9897692809, 1.0)),
                [12] = Create(12, "Mg", "Magnesium", (23.985041700, 0.7899), (24.98583692, 0.1000), (25.982592929, 0.1101)),
                [15] = Create(15, "P", "Phosphorus", (30.97376163, 1.0)),
                [16] = Create(16, "S", "Sulfur", (31.97207100, 0.9499), (32.97145876, 0.0075), (33.96786690, 0.0425), (35.96708076, 0.0001)),
                [17] = Create(17, "Cl", "Chlorine", (34.96885268, 0.7576), (36.96590259, 0.2424)),
                [19] = Create(19, "K", "Potassium", (38.96370668, 0.932581), (39.96399848, 0.000117), (40.96182576, 0.067302)),
                [20] = Create(20, "Ca", "Calcium", (39.96259098, 0.96941), (41.95861801, 0.00647), (42.9587666, 0.00135), (43.9554818, 0.02086), (45.9536926, 0.00004), (47.952534, 0.00187)),
                [26] = Create(26, "Fe", "Iron", (53.9396105, 0.05845), (55.9349375, 0.91754), (56.9353940, 0.02119), (57.9332756, 0.00282)),
                [29] = Create(29, "Cu", "Copper", (62.9295975, 0.6915), (64.9277895, 0.3085)),
                [30] = Create(30, "Zn", "Zinc", (63.9291422, 0.4863), (65.9260334, 0.2790), (66.9271273, 0.0410), (67.9248442, 0.1875), (69.9253193, 0.0062)),
                [34] = Create(34, "Se", "Selenium", (73.9224764, 0.0089), (75.9192136, 0.0937), (76.9199140, 0.0763), (77.9173091, 0.2377), (79.9165213, 0.4961), (81.9166994, 0.0873)),
                [35] = Create(35, "Br", "Bromine", (78.9183371, 0.5069), (80.9162906, 0.4931)),
                [53] = Create(53, "I", "Iodine", (126.904473, 1.0)),
            };
        }

        /// <summary>
        /// Neutron count is the isotope mass rounded to the nearest integer minus the atomic
        /// number: carbon's second entry, 13.0033548378, rounds to 13, and 13 − 6 gives 7 neutrons.
        /// Abundances are passed through unchanged.
        /// </summary>
        private static IElement Create(int atomicNumber, string symbol, string name, params (double Mass, double Abundance)[] isotopes)
        {
            return new Element(atomicNumber, symbol, name,
                isotopes.Select(x => (IIsotope)new Isotope(x.Mass, (int)Math.Round(x.Mass) - atomicNumber, x.Abundance)));
        }

        /// <summary>
        /// With no fixed isotope number, every call returns the same stored instance. With one,
        /// each call builds a new one-isotope element.
        /// </summary>
        public IElement GetElement(int atomicNumber, int? fixedIsotopeNumber = null)
        {
            // Only the atomic numbers in the table are known; any other value, including zero or a
            // negative number, throws.
            if (!_elements.TryGetValue(atomicNumber, out IElement element))
            {
                throw new TopDownException($"Element {atomicNumber} not found.");
            }

            return fixedIsotopeNumber == null ? element : CreateFixedIsotopeElement(element, fixedIsotopeNumber.Value);
        }

        public IElement GetElement(ReadOnlySpan<char> symbol, int? fixedIsotopeNumber = null)
        {
            string symbolString = symbol.ToString();
            // Linear scan over the stored elements using ordinal, case-sensitive string equality,
            // so "Cl" is found but "CL" throws.
            IElement element = _elements.Values.FirstOrDefault(x => x.Symbol == symbolString)
                ?? throw new TopDownException($"Element {symbolString} not found.");

            return fixedIsotopeNumber == null ? element : CreateFixedIsotopeElement(element, fixedIsotopeNumber.Value);
        }

        public IEnumerable<IElement> GetElements()
        {
            // Returns the dictionary's live value collection rather than a copy.
            return _elements.Values;
        }

        /// <summary>
        /// An element made of one isotope only, named by its mass number (protons plus neutrons),
        /// e.g. 13 for carbon-13. Its monoisotopic and average masses are both that isotope's mass.
        /// </summary>
        public static IElement CreateFixedIsotopeElement(IElement element, int fixedIsotopeNumber)
        {
            // The mass number is rebuilt as atomic number plus neutron count, so for carbon 13
            // selects the isotope with 7 neutrons. A number that matches no stored isotope throws.
            IIsotope isotope = element.Isotopes.FirstOrDefault(x => element.AtomicNumber + x.NeutronCount == fixedIsotopeNumber)
                ?? throw new TopDownException($"Isotope {fixedIsotopeNumber} of element {element.Symbol} not found.");

            // The kept isotope gets abundance 1.0 so that it carries the whole element; its mass
            // and neutron count are passed on as they are.
            return new Element(element.AtomicNumber, element.Symbol, element.Name, new IIsotope[] { new Isotope(isotope.AtomicMass, isotope.NeutronCount, 1.0) });
        }
    }
}
