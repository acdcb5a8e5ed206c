namespace TopDown.KernelDensityEstimation
{
  /// <summary>
  /// A kernel density curve: bin positions and the density at each, as parallel arrays.
  /// </summary>
  public class KdeData
  {
    public KdeData(double[] xValues, double[] yValues)
    {
      XValues = xValues;
      YValues = yValues;
    }

    public double[] XValues { get; }

    public double[] YValues { get; }
  }
}
