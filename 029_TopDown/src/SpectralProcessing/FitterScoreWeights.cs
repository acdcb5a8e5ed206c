/*
 * Holds three weights and an intercept, each set only during object creation through init
 * accessors and zero when left unset.
 */
namespace TopDown.SpectralProcessing
{
    public class FitterScoreWeights : IFitterScoreWeights
    {
        public FitterScoreWeights()
        {
        }

        public double IntensityWeight { get; init; }
        public double MzWeight { get; init; }
        public double SnrWeight { get; init; }
        public double Intercept { get; init; }
    }
}
