/*
 * Combines two q-value estimates for each forward hit, both computed over the same sorted forwards
 * and decoys: empirical q-values from decoy counting, and gamma-based q-values with dependency
 * correction. A hit scoring at or above the top decoy takes the gamma result when that q-value is
 * smaller; every other hit keeps the empirical result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TopDown.Reporting.Statistics;

public class EnhancedQValueCalculator : IQValueCalculator
{
    public IQValueCalculatorResultSet<T> CalculateQValues<T>(IEnumerable<IHitScorePair<T>> forwardHits, IEnumerable<double> decoyScores, bool applyDependencyCorrection = false)
    {
        var forwards = forwardHits.OrderByDescending(x => x.Score).ToList();
        var decoys = decoyScores.OrderByDescending(x => x).ToList();

        if (forwards.Count == 0 || decoys.Count == 0)
        {
            throw new TopDownException("Must have both forward hits and decoy scores");
        }

        var empiricalCalculator = new EmpiricalQValueCalculator();
        // Sorting is stable, so the empirical results line up index by index with forwards, and
        // the gamma results are checked to have the same count.
        var empiricalResultSet = empiricalCalculator.CalculateQValues(forwards, decoys);

        var empiricalResults = empiricalResultSet.Results.ToList();

        var gammaCalculator = new GammaQValueCalculator(1e-10, 1e-07);
        var gammaResults = gammaCalculator.CalculateQValues(forwards, decoys, true).Results.ToList();

        if (empiricalResults.Count != forwards.Count || gammaResults.Count != forwards.Count)
        {
            throw new TopDownException("Empirical or Gamma calculators returned different numbers of forwards.");
        }

        var resultList = new List<IQValueCalculatorResult<T>>();

        var topDecoy = decoys[0];

        for (var i = 0; i < empiricalResults.Count; i++)
        {
            // Example: if the top decoy scores 50, a hit scoring 60 with a gamma q of 0.001 and an
            // empirical q of 0.01 takes the gamma result, while a hit scoring 45 keeps the
            // empirical one.
            if (forwards[i].Score >= topDecoy && gammaResults[i].QValue < empiricalResults[i].QValue)
            {
                resultList.Add(gammaResults[i]);
            }
            else
            {
                resultList.Add(empiricalResults[i]);
            }
        }

        // The dependency correction reported is the empirical one, which is 1.0 because that
        // calculator was called without correction.
        return new QValueCalculatorResultSet<T>(resultList, empiricalResultSet.DependencyCorrection);
    }
}
