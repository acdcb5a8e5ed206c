/*
 * Stores an isotope's atomic mass, neutron count and relative abundance as settable values. One
 * constructor copies any IIsotope for writing to JSON. The [JsonConstructor] one, whose parameter
 * names match the properties, rebuilds the isotope when reading.
 */
using System.Text.Json.Serialization;
using TopDownProteomics.Chemistry;

namespace TopDown
{
    /// <summary>
    /// One isotope of an element in the form the core-information JSON stores it.
    /// </summary>
    public class IsotopeForJson : IIsotope
    {
        public IsotopeForJson(IIsotope isotope)
        {
            AtomicMass = isotope.AtomicMass;
            NeutronCount = isotope.NeutronCount;
            RelativeAbundance = isotope.RelativeAbundance;
        }

        [JsonConstructor]
        public IsotopeForJson(double atomicMass, int neutronCount, double relativeAbundance)
        {
            AtomicMass = atomicMass;
            NeutronCount = neutronCount;
            RelativeAbundance = relativeAbundance;
        }

        public double AtomicMass { get; set; }
        public int NeutronCount { get; set; }
        public double RelativeAbundance { get; set; }
    }
}
