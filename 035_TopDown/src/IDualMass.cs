/*
 * Declares anything whose mass can be read as either a monoisotopic or an average value.
 */
using TopDownProteomics.Chemistry;

namespace TopDown
{
    public interface IDualMass
    {
        double GetMass(MassType massType);
    }
}
