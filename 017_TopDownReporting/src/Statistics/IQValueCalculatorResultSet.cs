using System.Collections.Generic;

namespace TopDown.Reporting.Statistics;

/// <summary>
/// The results of one q-value calculation, in descending score order, and the dependency factor applied
/// </summary>
public interface IQValueCalculatorResultSet<out T>
{
    IEnumerable<IQValueCalculatorResult<T>> Results { get; }

    double DependencyCorrection { get; }
}
