/*
 * An m/z value paired with the ion's slope.
 */
namespace TopDown.Cadmium;

public interface IMzSlope : IHasMz
{
    double Slope { get; }
}
