using System;
using System.Collections.Generic;
using System.Linq;

namespace TopDown.Reporting.Statistics;

/// <summary>
/// Estimates q-values from the count of decoys scoring at or above each forward hit.
/// </summary>
public class EmpiricalQValueCalculator : IQValueCalculator
{
    /// <summary>
    /// Rounding hides floating-point noise before the running minimum compares neighbouring values.
    /// </summary>
    public static int RoundingDigits = 10;

    /// <summary>
    /// Calculates empirical FDRs with optional dependency correction (i.e. conversion of p-values to q-values)
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="forwardHits"></param>
    /// <param name="decoyScores"></param>
    /// <param name="applyDependencyCorrection"></param>
    /// <returns></returns>
    public IQValueCalculatorResultSet<T> CalculateQValues<T>(IEnumerable<IHitScorePair<T>> forwardHits, IEnumerable<double> decoyScores, bool applyDependencyCorrection = false)
    {
        var forwardEnumerator = forwardHits.OrderByDescending(h => h.Score);

        var decoyEnumerator = decoyScores.OrderByDescending(h => h);

        var forwards = forwardEnumerator.ToList();
        var decoys = decoyEnumerator.ToList();

        var speciesCount = forwards.Count;
        var decoyCount = decoys.Count;

        var dependencyCorrection = 1.0;

        // if dependencyCorrection is 1, then no dependency correction is applied.
        // if dependencyCorrection is > 1, then dependency correction is applied using the form pvalueUncorrect * sum(1 to N), where N is the number of forwards.  The purpose of this dependency correction is to convert p-values to q-values

        if (applyDependencyCorrection)
        {
            // Example: with 3 forwards the factor is 1 + 1/2 + 1/3 ≈ 1.833.
            dependencyCorrection = Enumerable.Range(1, speciesCount).Sum(x => (1.0 / x));
        }

        var posIndex = decoyCount - 1;
        var prev = 1.0;

        var hitResults = new QValueCalculatorResult<T>[speciesCount];

        // Walking from the worst score to the best with a running minimum keeps q-values
        // non-increasing as scores improve.
        for (var fi = speciesCount - 1; fi >= 0; fi--)
        {
            var forward = forwards[fi];

            var forwardScore = forward.Score;
            // posIndex only moves down, so each decoy is visited once across all forwards.
            for (; posIndex >= 0; posIndex--)
            {
                if (decoys[posIndex] >= forwardScore)
                {
                    break;
                }
            }
            var nDecoy = posIndex + 1;
            var nTarget = fi + 1;

            // Example: 1 decoy at or above the score out of 9 decoys gives (1+1)/(9+1) = 0.2.
            var pValue = ((double)(nDecoy + 1) / (decoyCount + 1));
            var rawQValue = pValue * speciesCount / nTarget * dependencyCorrection;
            rawQValue = Math.Round(rawQValue, RoundingDigits);
            // Starting prev at 1 caps every q-value at 1.
            var qValue = Math.Min(prev, rawQValue);

            prev = qValue;

            hitResults[fi] = new QValueCalculatorResult<T>(forward.Hit, qValue, pValue, nTarget);
        }

        return new QValueCalculatorResultSet<T>(hitResults, dependencyCorrection);
    }
}
