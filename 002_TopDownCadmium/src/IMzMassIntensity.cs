/*
 * An m/z value with separate intensities on the m/z and mass scales.
 */
namespace TopDown.Cadmium;

public interface IMzMassIntensity : IHasMz
{
    double MzIntensity { get; }
    double MassIntensity { get; }
}
