/*
 * Models one charge state from a sorted sample of slopes and scores a slope by the fraction of
 * that sample lying beyond it. GetScoreForSlope uses the one-sided test.
 */
using MathNet.Numerics.Statistics;
using System.Linq;

namespace TopDown.Cadmium;

public class EmpiricalSingleChargeData : ISingleChargeData
{
    public EmpiricalSingleChargeData(int charge, IList<double> slopes, double fallbackMeanStdDevRatio = 25)
    {
        Charge = charge;
        Mean = slopes.Average();
        StandardDeviation = slopes.StandardDeviation();
        // MathNet's sample deviation is NaN for fewer than two values. In that case a mean of 100
        // with the default ratio 25 gives 4.
        if (double.IsNaN(StandardDeviation))
        {
            StandardDeviation = Mean / fallbackMeanStdDevRatio;
        }
        OrderedSlopes = slopes.ToArray();
        Array.Sort(OrderedSlopes);
    }

    public EmpiricalSingleChargeData(int charge, double slopes, double StdDev)
    {
        Charge = charge;
        Mean = slopes;
        StandardDeviation = StdDev;
        OrderedSlopes = [slopes];
    }

    public int Charge { get; }
    public double Mean { get; }
    public double StandardDeviation { get; }
    public double[] OrderedSlopes { get; }

    public double GetScoreForSlope(double slope)
    {
        return OneSidedTest(slope);
    }

    public double TwoSidedTest(double slope)
    {
        var diff = Math.Abs(Mean - slope);
        var lowBound = Mean - diff;
        var highBound = Mean + diff;
        var lowBoundIdx = Array.BinarySearch(OrderedSlopes, lowBound);
        if (lowBoundIdx < 0) lowBoundIdx = ~lowBoundIdx;
        var highBoundIdx = Array.BinarySearch(OrderedSlopes, highBound);
        if (highBoundIdx < 0) highBoundIdx = ~highBoundIdx;
        // Example: slopes 1 to 5 (mean 3) and slope 4 give the window 2 to 4, indexes 1 and 3, so
        // the score is 0.4.
        return (highBoundIdx - lowBoundIdx) / (double)OrderedSlopes.Length;
    }

    public double OneSidedTest(double slope)
    {
        var idx = Array.BinarySearch(OrderedSlopes, slope);
        if (idx < 0) idx = ~idx;
        var lessThanSlope = 0;
        if (slope >= Mean)
        {
            // Example: slopes 1 to 5 with mean 3 and slope 4 give idx 3 and score 2/5. Slope 2,
            // below the mean, gives idx 1 and score 1/5.
            lessThanSlope = OrderedSlopes.Length - idx;
        }
        else
        {
            lessThanSlope = idx;
        }
        return lessThanSlope / (double)OrderedSlopes.Length;
    }
}
