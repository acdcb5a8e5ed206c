/*
 * Fits a least-squares line to an inclusive run of plot points and keeps its slope, intercept and
 * R squared; Fit builds the line from running sums, then scores it against the mean.
 */
namespace TopDown.Cadmium.Transients;

/// <summary>
/// A straight-line fit over the STORI plot points Start..Stop (inclusive); Slope is per point.
/// </summary>
public class LinearSegment
{
    public LinearSegment(int start, int stop, double slope, double intercept, double rSquared)
    {
        Start = start;
        Stop = stop;
        Slope = slope;
        Intercept = intercept;
        RSquared = rSquared;
    }

    public int Start { get; }
    public int Stop { get; }
    public double Slope { get; }
    public double Intercept { get; }
    public double RSquared { get; }
    /// <summary>
    /// Inclusive count: Start 3 and Stop 7 give 5 points.
    /// </summary>
    public int Length => Stop - Start + 1;

    /// <summary>
    /// Least-squares line through y[start..stop].
    /// </summary>
    public static LinearSegment Fit(ReadOnlySpan<float> y, int start, int stop)
    {
        int n = stop - start + 1;
        // Fewer than two points give slope 0 and R squared 0, with the single value as intercept,
        // or 0 when stop is before start.
        if (n < 2)
            return new LinearSegment(start, stop, 0, n == 1 ? y[start] : 0, 0);

        double sumX = 0, sumY = 0, sumXX = 0, sumXY = 0;
        for (int i = start; i <= stop; i++)
        {
            // x is the absolute plot index, so Intercept is the line's value at index 0, not at
            // start.
            sumX += i;
            sumY += y[i];
            sumXX += (double)i * i;
            sumXY += (double)i * y[i];
        }

        double denominator = n * sumXX - sumX * sumX;
        // Example: y of 1, 3, 5 at indices 0 to 2 gives slope (39 - 27) / 6 = 2 and intercept 1, a
        // perfect fit.
        double slope = (n * sumXY - sumX * sumY) / denominator;
        double intercept = (sumY - slope * sumX) / n;

        double meanY = sumY / n;
        double totalSquares = 0, residualSquares = 0;
        for (int i = start; i <= stop; i++)
        {
            double residual = y[i] - (intercept + slope * i);
            residualSquares += residual * residual;
            totalSquares += (y[i] - meanY) * (y[i] - meanY);
        }

        // A flat line that is matched exactly counts as a perfect fit.
        double rSquared = totalSquares == 0 ? (residualSquares == 0 ? 1 : 0) : 1 - residualSquares / totalSquares;
        return new LinearSegment(start, stop, slope, intercept, rSquared);
    }
}
