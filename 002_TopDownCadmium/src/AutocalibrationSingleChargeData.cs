/*
 * Scores a slope by the normal probability density at that slope, using this charge's mean and
 * standard deviation.
 */
using MathNet.Numerics.Distributions;

namespace TopDown.Cadmium;
public record AutocalibrationSingleChargeData(int Charge, double Mean, double StandardDeviation) : ISingleChargeData
{
    public double GetScoreForSlope(double slope)
    {
        var gaussianGenerator = new Normal(Mean, StandardDeviation);
        return gaussianGenerator.Density(slope);
    }
}
