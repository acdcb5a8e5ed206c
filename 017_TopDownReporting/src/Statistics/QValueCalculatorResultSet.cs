using System.Collections.Generic;

namespace TopDown.Reporting.Statistics;

/// <summary>
/// The results of one q-value calculation and the dependency factor applied
/// </summary>
public class QValueCalculatorResultSet<T> : IQValueCalculatorResultSet<T>
{
    public QValueCalculatorResultSet(IEnumerable<IQValueCalculatorResult<T>> results, double dependencyCorrection)
    {
        Results = results;
        DependencyCorrection = dependencyCorrection;
    }

    public IEnumerable<IQValueCalculatorResult<T>> Results { get; }

    public double DependencyCorrection { get; }
}
