/*
 * Describes a chemical element by atomic number, symbol, name and isotope list, and reports mass
 * through IDualMass.
 */
using System.Collections.Generic;
using TopDown.Chemistry;
using TopDownProteomics.Chemistry;

namespace TopDown.Interfaces
{
    public interface IElement : IDualMass
    {
        int AtomicNumber { get; }
        string Symbol { get; }
        string Name { get; }

        IList<Isotope> Isotopes { get; } 
    }
}
