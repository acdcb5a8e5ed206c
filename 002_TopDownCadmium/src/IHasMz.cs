/*
 * Base contract for anything that exposes an m/z value.
 */
namespace TopDown.Cadmium;

public interface IHasMz
{
    double Mz { get; }
}
