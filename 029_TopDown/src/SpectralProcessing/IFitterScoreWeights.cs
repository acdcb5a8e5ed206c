namespace TopDown.SpectralProcessing
{
    /// <summary>
    /// Weights of a linear fit score over intensity, m/z error and signal-to-noise.
    /// </summary>
    public interface IFitterScoreWeights
    {
        double IntensityWeight { get; }
        double MzWeight { get; }
        double SnrWeight { get; }
        double Intercept { get; }
    }
}
