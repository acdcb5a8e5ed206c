namespace TopDown.Scoring.Lambda
{
    /// <summary>
    /// Gives the mass over which the fragment noise is spread.
    /// </summary>
    public interface IOmegaNoiseCalculator
    {
        double CalculateOmegaNoiseMass(double theoreticalMass, double? observedMass);
    }
}
