using System;
using System.Collections.Generic;
using TopDown.KernelDensityEstimation.Binner;
using TopDown.KernelDensityEstimation.Kernels;

namespace TopDown.KernelDensityEstimation
{
  public static class KdeCreator
  {
    /// <summary>
    /// When no bandwidth is given it is set from the spread of the data. The grid covers the data
    /// range widened by cutOffSigma bandwidths on each side.
    /// </summary>
    public static KdeData CreateKde(double[] data, double? bandwidth = null, bool normalizeByDatapoints = true,
      double cutOffSigma = 4)
    {
      var (mean, min, max) = GetStats(data);

      bandwidth ??= SilvermanBandwidth(mean, data.Length);

      Func<double, IKernel> kernelFactory = (x) => new NormalKernel(x, bandwidth.Value);

      var effectiveLowerBound = kernelFactory(min).GetLowerBound(cutOffSigma);

      var effectiveUpperBound = kernelFactory(max).GetUpperBound(cutOffSigma);

      // The step is at most a hundredth of the range. Note that a zero step would divide by zero
      // when the bin count is set.
      var binner = new FixedSampleRateBinner(Math.Min((effectiveUpperBound - effectiveLowerBound) / 100, mean * 3 / 20),
        effectiveLowerBound, effectiveUpperBound, cutOffSigma);
      
      return CreateKde(data, binner, kernelFactory, normalizeByDatapoints);
    }

    /// <summary>
    /// The IQR term is 1.35·sd, so the min is always sd, and the size factor is n^-1/5:
    /// the result is 0.9·sd·n^-1/5.
    /// </summary>
    private static double SilvermanBandwidth(double sd, int totalLength)
    {
      var irq = 1.35 * sd;
      return 0.9 * Math.Min(sd, irq / 1.35) * Math.Pow(totalLength, -0.2);
    }

    /// <summary>
    /// Welford's running mean and variance. With fewer than two values the standard deviation is
    /// NaN; the first item returned is the standard deviation.
    /// </summary>
    private static Tuple<double, double, double> GetStats(double[] data)
    {
      var min = double.MaxValue;
      var max = double.MinValue;

      int n = 0;
      double mean = 0;
      double m2 = 0;

      for (int x = 0; x < data.Length; x++)
      {
        if (data[x] < min) min = data[x];
        if (data[x] > max) max = data[x];
        n += 1;
        double delta = data[x] - mean;
        mean += delta / n;
        m2 += delta * (data[x] - mean);
      }

      double standardDeviation = Math.Sqrt(m2 / (n - 1));

      return new Tuple<double, double, double>(standardDeviation, min, max);
    }

    public static KdeData CreateKde<T>(ICollection<T> data, IBinner binner, Func<T, IKernel> kernelFunction,
      bool normalizeByDatapoints = true)
    {
      foreach (var d in data)
      {
        // Each kernel gets weight 1/n, so the curve is scaled by the number of points.
        binner.BinKernel(kernelFunction(d), normalizeByDatapoints ? (1.0 / data.Count) : 1);
      }

      return new KdeData(binner.GetXValues(), binner.GetYValues());
    }
  }
}
