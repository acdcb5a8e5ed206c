using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics;

namespace TopDown.Reporting.Statistics;

/// <summary>
/// Fits a gamma distribution to the decoy scores (maximum likelihood) and takes each forward's p-value as the
/// upper tail of that distribution at its score; q-values follow by Benjamini-Hochberg.
/// </summary>
public class GammaQValueCalculator : IQValueCalculator
{
    private readonly double _tolerance;
    private readonly double _minimumPValue;

    /// <param name="tolerance">Convergence tolerance of the shape estimate</param>
    /// <param name="minimumPValue">Smallest p-value given (keeps p-values off zero)</param>
    public GammaQValueCalculator(double tolerance, double minimumPValue)
    {
        _tolerance = tolerance;
        _minimumPValue = minimumPValue;
    }

    public IQValueCalculatorResultSet<T> CalculateQValues<T>(IEnumerable<IHitScorePair<T>> forwardHits, IEnumerable<double> decoyScores, bool applyDependencyCorrection = false)
    {
        var forwards = forwardHits.OrderByDescending(x => x.Score).ToList();
        var decoys = decoyScores.Select(x => x <= 0 ? double.Epsilon : x).ToList();

        if (decoys.Count == 0)
        {
            throw new TopDownException("Must have decoy scores");
        }

        var (shape, rate) = EstimateGamma(decoys);

        var count = forwards.Count;
        var dependencyCorrection = applyDependencyCorrection ? Enumerable.Range(1, count).Sum(x => 1.0 / x) : 1.0;

        var pValues = forwards
            .Select(f => f.Score <= 0 ? 1.0 : Math.Max(_minimumPValue, SpecialFunctions.GammaUpperRegularized(shape, rate * f.Score)))
            .ToArray();

        var results = new QValueCalculatorResult<T>[count];
        var previous = 1.0;
        for (var i = count - 1; i >= 0; i--)
        {
            var q = Math.Min(previous, pValues[i] * count / (i + 1) * dependencyCorrection);
            previous = q;
            results[i] = new QValueCalculatorResult<T>(forwards[i].Hit, q, pValues[i], i + 1);
        }

        return new QValueCalculatorResultSet<T>(results, dependencyCorrection);
    }

    internal (double Shape, double Rate) EstimateGamma(IList<double> values)
    {
        var mean = values.Average();
        var s = Math.Log(mean) - values.Average(Math.Log);

        // All values equal: a very narrow distribution around them
        if (s <= 0)
        {
            var narrowShape = 1.0 / _tolerance;
            return (narrowShape, narrowShape / mean);
        }

        // Starting value (Minka), then Newton on ln(k) - digamma(k) = s
        var k = (3 - s + Math.Sqrt((s - 3) * (s - 3) + 24 * s)) / (12 * s);
        for (var iteration = 0; iteration < 100; iteration++)
        {
            var f = Math.Log(k) - SpecialFunctions.DiGamma(k) - s;
            var h = k * 1e-5;
            var trigamma = (SpecialFunctions.DiGamma(k + h) - SpecialFunctions.DiGamma(k - h)) / (2 * h);
            var next = k - f / (1 / k - trigamma);
            if (next <= 0)
            {
                next = k / 2;
            }

            var done = Math.Abs(next - k) <= _tolerance * k;
            k = next;
            if (done)
            {
                break;
            }
        }

        return (k, k / mean);
    }
}
