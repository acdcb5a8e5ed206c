using System.Collections.Generic;

namespace TopDown.Reporting.Statistics;

/// <summary>
/// Gives each forward hit a p- and q-value from its score and the decoy scores (higher scores are better)
/// </summary>
public interface IQValueCalculator
{
    IQValueCalculatorResultSet<T> CalculateQValues<T>(IEnumerable<IHitScorePair<T>> forwardHits, IEnumerable<double> decoyScores, bool applyDependencyCorrection = false);
}
