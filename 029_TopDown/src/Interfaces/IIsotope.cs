/*
 * An isotope, described only by its mass and abundance.
 */
namespace TopDown.Interfaces
{
    public interface IIsotope
    {
        double Mass { get; }
        double Abundance { get; }
    }
}
