namespace TopDown.Reporting.Statistics;

/// <summary>
/// The q- and p-value of one forward hit
/// </summary>
public interface IQValueCalculatorResult<out T>
{
    T Hit { get; }

    double QValue { get; }

    double PValue { get; }
}
