/*
 * Stores, for each charge, the cumulative probability of the slope over a grid of evenly spaced
 * slope columns, and answers how much probability each charge puts between two slopes.
 * CreateFromCalibrationData fills rows for calibrated charges straight from their sorted slope
 * samples. It then fits a line across charge for each of a set of slope quantiles and uses those
 * lines to build rows for the charges in between that have no samples. GetChargeLikelihoods reads
 * any row by interpolating between columns and subtracting the cumulative values at the two ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics;
using TopDown.Tools;

namespace TopDown.Cadmium
{
    /// <summary>
    /// Rows are charges, with charge c at index c - 1; column k holds the cumulative probability at
    /// slope (k + 1) times the slope delta.
    /// </summary>
    public class SlopeChargeDensityMatrix
    {
        /// <summary>
        /// Width of one slope column.
        /// </summary>
        private double _slopeDelta;
        private double[,] _chargeSlopeCumulativeProbabilityMatrix;

        /// <summary>
        /// One fitted line giving the slope at a given cumulative probability as a function of
        /// charge, along with the R² of that fit.
        /// </summary>
        private class QuantileRegression
        {
            public QuantileRegression(double quantile, double slope, double intercept, double rSquared)
            {
                Quantile = quantile;
                Slope = slope;
                Intercept = intercept;
                RSquared = rSquared;
            }

            public double Quantile { get; set; }
            public double Slope { get; set; }
            public double Intercept { get; set; }
            public double RSquared { get; set; }
        }

        public SlopeChargeDensityMatrix(double[,] chargeSlopeCumulativeProbabilityMatrix, double slopeDelta)
        {
            _chargeSlopeCumulativeProbabilityMatrix = chargeSlopeCumulativeProbabilityMatrix;
            _slopeDelta = slopeDelta;
        }

        public double SlopeDelta => _slopeDelta;

        /// <summary>
        /// Returns the stored array itself, so changes made by callers alter this matrix.
        /// </summary>
        public double[,] Matrix => _chargeSlopeCumulativeProbabilityMatrix;

        public double[] GetChargeLikelihoods(double minSlope, double maxSlope)
        {
            if (minSlope >= maxSlope)
            {
                throw new ArgumentException("Min slope must be strictly less than max slope.");
            }

            // Column k stands for slope (k + 1) * delta, hence the minus one. Example: delta 1000
            // and slopes 2500 to 4000 give indices 1.5 and 3.0. The lower value is interpolated
            // halfway between columns 1 and 2, the upper is read straight from column 3, and their
            // difference is the result.
            double minIndex = minSlope / _slopeDelta - 1;
            double maxIndex = maxSlope / _slopeDelta - 1;
            if (minIndex < 0)
            {
                minIndex = 0;
            }

            if (maxIndex > _chargeSlopeCumulativeProbabilityMatrix.GetLength(1) - 1)
            {
                maxIndex = _chargeSlopeCumulativeProbabilityMatrix.GetLength(1) - 1;
            }

            double[] results = new double[_chargeSlopeCumulativeProbabilityMatrix.GetLength(0)];
            // A range lying fully below the first column or above the grid collapses after clamping and yields
            // all zeros.
            if (minIndex >= maxIndex)
            {
                return results;
            }

            // Column index + 1 is read only when an index is fractional. Since minIndex < maxIndex
            // ≤ last column, neither read goes past the grid.
            int minInt = (int) Math.Floor(minIndex);
            int maxInt = (int) Math.Floor(maxIndex);
            for (int i = 0; i < _chargeSlopeCumulativeProbabilityMatrix.GetLength(0); i++)
            {
                double minP;
                if (minInt == minIndex)
                {
                    minP = _chargeSlopeCumulativeProbabilityMatrix[i, minInt];
                }
                else
                {
                    minP = MathUtility.LinearInterpolationToFindY(minInt, _chargeSlopeCumulativeProbabilityMatrix[i, minInt],
                        minInt + 1, _chargeSlopeCumulativeProbabilityMatrix[i, minInt + 1])(minIndex);
                }

                double maxP;
                if (maxInt == maxIndex)
                {
                    maxP = _chargeSlopeCumulativeProbabilityMatrix[i, maxInt];
                }
                else
                {
                    maxP = MathUtility.LinearInterpolationToFindY(maxInt, _chargeSlopeCumulativeProbabilityMatrix[i, maxInt],
                        maxInt + 1, _chargeSlopeCumulativeProbabilityMatrix[i, maxInt + 1])(maxIndex);
                }

                results[i] = maxP - minP;
            }

            return results;
        }

        public static SlopeChargeDensityMatrix CreateFromCalibrationData(
            IList<EmpiricalSingleChargeData> empiricalSingleChargeDatas, int numSlopeRows, int inverseQuantileFraction)
        {
            // Sorting by charge makes the highest charge the row count and keeps the regression
            // inputs in charge order.
            empiricalSingleChargeDatas = empiricalSingleChargeDatas.OrderBy(e => e.Charge).ToArray();
            int numChargeCols = empiricalSingleChargeDatas.Last().Charge;
            // The step is the largest observed slope over numSlopeRows - 1, so the last column
            // boundary lies one step beyond every sample: a maximum slope of 1000 with 11 columns
            // gives a step of 100 and a last boundary of 1100.
            double slopeDelta = empiricalSingleChargeDatas.Max(e => e.OrderedSlopes.Last()) / (numSlopeRows - 1);
            double[,] results = new double[numChargeCols, numSlopeRows];
            // One row per calibrated charge, with inverseQuantileFraction + 1 quantile levels from
            // 0 to 1.
            double[,] calQuantiles = new double[empiricalSingleChargeDatas.Count, inverseQuantileFraction + 1];
            double quantileIncrement = 1.0 / inverseQuantileFraction;
            for (int j = 0; j < empiricalSingleChargeDatas.Count; j++)
            {
                EmpiricalSingleChargeData empiricalSingleChargeData = empiricalSingleChargeDatas[j];
                int charge = empiricalSingleChargeData.Charge;
                int numSlopeSamples = empiricalSingleChargeData.OrderedSlopes.Length;
                int indA = 0;
                int indB = 0;
                // OrderedSlopes must be ascending. Stepping i back after a column or quantile is
                // written makes the same sample be checked again, so one sample can close several
                // columns or quantiles before the walk moves on.
                for (int i = 0; i < numSlopeSamples; i++)
                {
                    double s = empiricalSingleChargeData.OrderedSlopes[i];
                    double cumulativeP = (double) i / (double) numSlopeSamples;
                    // assign cumulative probabilities to all slopes at that moment
                    if (indA < numSlopeRows && s > (indA + 1) * slopeDelta)
                    {
                        // A column gets the share of samples before the first one that exceeds its
                        // boundary, which for sorted data is the share at or below it. Example:
                        // slopes 100, 250, 260 and 900 with step 200 give 0.25 for the first
                        // column and 0.75 for the next three.
                        results[charge - 1, indA] = cumulativeP;
                        indA += 1;
                        i -= 1;
                    }
                    // calculate quantiles along the way for the regressions
                    else if (indB < inverseQuantileFraction && cumulativeP > indB * quantileIncrement)
                    {
                        // Quantile level indB takes the first sample whose position share i / n
                        // strictly exceeds that level.
                        calQuantiles[j, indB] = s;
                        indB += 1;
                        i -= 1;
                    }
                    else if (i >= numSlopeSamples - 1)
                    {
                        // The top level, 1, is the last sample's slope, set once every lower
                        // column and quantile has been handled for that sample.
                        calQuantiles[j, inverseQuantileFraction] = s;
                    }
                }

                // Columns never exceeded by any sample hold all the probability.
                for (; indA < numSlopeRows; indA++)
                {
                    results[charge - 1, indA] = 1;
                }
            }

            var quantileRegressions = new QuantileRegression[inverseQuantileFraction + 1];
            var orderedCharges = empiricalSingleChargeDatas.Select(e => (double) e.Charge).ToArray();
            // Each quantile level gets its own least-squares line of slope against charge over the
            // calibrated charges, and its R² is written to the console.
            for (int quantileIndex = 0; quantileIndex < inverseQuantileFraction + 1; quantileIndex++)
            {
                var y = Enumerable.Range(0, empiricalSingleChargeDatas.Count)
                    .Select(i => calQuantiles[i, quantileIndex])
                    .ToArray();

                var (fitIntercept, fitSlope) = Fit.Line(orderedCharges, y);
                var rSquared = GoodnessOfFit.RSquared(orderedCharges.Select(c => fitSlope * c + fitIntercept), y);
                // save fits
                QuantileRegression quantileRegression = new QuantileRegression(
                    quantileIncrement * quantileIndex,
                    fitSlope,
                    fitIntercept,
                    rSquared);
                quantileRegressions[quantileIndex] = quantileRegression;
                Console.WriteLine($"Goodness of fit of quantile {quantileRegression.Quantile}: {quantileRegression.RSquared}");
            }

            // interpolate other points to quantile points
            var nonCalibratedOrderedCharges = Enumerable
                .Range(1, numChargeCols)
                .Except(empiricalSingleChargeDatas.Select(e => e.Charge).ToArray()).ToArray();
            var quantiles = quantileRegressions.Select(q => q.Quantile).ToArray();
            // Charges from 1 to the highest calibrated one that have no samples get rows built
            // from the fitted lines.
            foreach (int charge in nonCalibratedOrderedCharges)
            {
                // The fitted lines give this charge's slope at each quantile level. The scan below
                // assumes these rise with the level, since indC only moves forward as the column
                // boundary grows.
                var quantileSlopes = quantileRegressions.Select(q => q.Slope * charge + q.Intercept).ToArray();
                int indC = 0;
                // assign conditional cumulative probabilities to all rows for this charge
                for (int i = 0; i < numSlopeRows; i++)
                {
                    double s = slopeDelta * (i + 1);
                    for (; indC < quantileSlopes.Length; indC++)
                    {
                        if (quantileSlopes[indC] > s) break;
                    }

                    // Past the top quantile the column is 1, below the lowest it is 0, and
                    // otherwise it is interpolated between the two neighbouring levels. Example:
                    // increment 0.25, predicted slopes 100, 200, 300, 400 and 500, and boundary
                    // 250 give 0.25 + 0.5 × 0.25 = 0.375.
                    if (indC >= quantileSlopes.Length)
                    {
                        results[charge - 1, i] = 1;
                    }
                    else if (indC == 0)
                    {
                        results[charge - 1, i] = 0;
                    }
                    else
                    {
                        // linear interpolate to quantile
                        var s1 = quantileSlopes[indC - 1];
                        results[charge - 1, i] = quantiles[indC - 1] +
                                                 ((s - s1) / (quantileSlopes[indC] - s1)) * quantileIncrement;
                    }
                }
            }

            return new SlopeChargeDensityMatrix(results, slopeDelta);
        }
    }
}
