namespace TopDown.Reporting.Statistics;

/// <summary>
/// The q- and p-value of one forward hit and its rank among the forwards (1 = best)
/// </summary>
public class QValueCalculatorResult<T> : IQValueCalculatorResult<T>
{
    public QValueCalculatorResult(T hit, double qValue, double pValue, int rank)
    {
        Hit = hit;
        QValue = qValue;
        PValue = pValue;
        Rank = rank;
    }

    public T Hit { get; }

    public double QValue { get; }

    public double PValue { get; }

    public int Rank { get; }
}
