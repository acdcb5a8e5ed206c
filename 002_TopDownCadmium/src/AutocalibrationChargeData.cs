/*
 * Builds per-charge Gaussian slope models from a calibration coefficient, where charge z is
 * expected at slope coefficient × z. One factory sorts observed ion slopes into bins by their
 * rounded slope-to-coefficient ratio and uses each bin's spread as the width. The other factory
 * derives the width from a fixed mean-to-deviation ratio. Both return models for charges 1 through
 * maxCharge in ascending order.
 */
using MathNet.Numerics.Statistics;

namespace TopDown.Cadmium;
public class AutocalibrationChargeData : IChargeData
{
    private AutocalibrationChargeData(double calibrationCoefficient)
    {
        CalibrationCoefficient = calibrationCoefficient;
    }

    public static AutocalibrationChargeData FromCalibrationCoefficient(double calibrationCoefficient, IEnumerable<ISingleIon> ions, int maxCharge)
    {
        // The arrays are sized maxCharge + 1 so each index equals the assumed charge. Count, sum
        // and sum of squares are all the variance step needs.
        var chargedSlopes = new int[maxCharge + 1];
        var chargedSlopeSum = new double[maxCharge + 1];
        var chargedSlopeSumSquared = new double[maxCharge + 1];
        foreach (var ion in ions)
        {
            // Example: slope 52 with coefficient 10 rounds to charge 5. A negative slope gives a
            // negative charge and is skipped.
            var assumedCharge = (int)Math.Round(ion.Slope / calibrationCoefficient);
            if (assumedCharge < 0 || assumedCharge > maxCharge) continue;
            chargedSlopes[assumedCharge]++;
            chargedSlopeSum[assumedCharge] += ion.Slope;
            chargedSlopeSumSquared[assumedCharge] += ion.Slope * ion.Slope;
        }

        var chargeStates = new List<ISingleChargeData>(maxCharge);
        for (var charge = 1; charge <= maxCharge; charge++)
        {
            var expectedMean = calibrationCoefficient * charge;
            var mean = 0d;
            var std = 0d;
            if (chargedSlopes[charge] > 0)
            {
                mean = chargedSlopeSum[charge] / chargedSlopes[charge];
                // This is the population deviation computed from the sums. Slopes 48 and 52 give
                // mean 50 and mean square 2504, so the variance is 4 and std is 2. A bin with no
                // ions keeps std at 0.
                std = Math.Sqrt(chargedSlopeSumSquared[charge] / chargedSlopes[charge] - mean * mean);
            }
            chargeStates.Add(new AutocalibrationSingleChargeData(charge, expectedMean, std));
        }
        return new AutocalibrationChargeData(calibrationCoefficient)
        {
            SingleChargeDatas = chargeStates
        };
    }
    public static AutocalibrationChargeData FromCalibrationCoefficientFixedRatio(double calibrationCoefficient, int maxCharge, double meanStdDevRatio=25)
    {
        var chargeStates = new List<ISingleChargeData>(maxCharge);
        for (var charge = 1; charge <= maxCharge; charge++)
        {
            var mean = calibrationCoefficient * charge;
            // Example: coefficient 10, charge 3 and ratio 25 give mean 30 and std 1.2.
            var std = mean / meanStdDevRatio;
            chargeStates.Add(new AutocalibrationSingleChargeData(charge, mean, std));
        }
        return new AutocalibrationChargeData(calibrationCoefficient)
        {
            SingleChargeDatas = chargeStates
        };
    }

    public double CalibrationCoefficient { get; }
    public IList<ISingleChargeData> SingleChargeDatas { get; init; }
}
