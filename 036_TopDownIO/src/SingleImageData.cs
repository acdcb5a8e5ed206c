/*
 * Pairs a mass value with a two-dimensional grid of intensities.
 */
namespace TopDown.IO;
public class SingleImageData(double mass, double[,] intensities)
{
    public double Mass { get; } = mass;
    public double[,] Intensities { get; } = intensities;
}
