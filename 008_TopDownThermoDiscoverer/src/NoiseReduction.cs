/*
 * Text labels for noise-reduction confidence levels, kept as string constants rather than enum
 * members.
 */
namespace TopDown.Thermo.Discoverer
{
    public class NoiseReduction
    {
        public const string FiftyConfidence = "50% Confidence";
        public const string SixtyeightConfidence = "68% Confidence";
        public const string NinetyFiveConfidence = "95% Confidence";
        public const string NinetyNineConfidence = "99% Confidence";
    }
}
