/*
 * Lets a type report its mass as monoisotopic or average, chosen by MassType.
 */
namespace TopDown.Interfaces
{
    public interface IDualMass
    {
        double GetMass(MassType massType);
    }
}
