/*
 * Accumulates kernel densities on a grid of bins whose x-to-index mapping the subclasses define.
 * FixedSampleRateBinner spaces bins evenly in x, and PPMBinner spaces them evenly in log x, so
 * each step is a constant relative distance. Callers bin any number of kernels, then read
 * positions from GetXValues and summed densities from GetYValues.
 */
using System;
using TopDown.KernelDensityEstimation.Kernels;

namespace TopDown.KernelDensityEstimation.Binner
{
  public abstract class BinnerBase : IBinner
  {
    private readonly int _binCount;
    protected readonly double _minX;
    private readonly double _maxX;
    private readonly double _cutOffSigma;
    
    private readonly double[] _binndedArray;

    protected abstract int GetIndex(double x);
    protected abstract double GetXFromIndex(int index);

    public BinnerBase(int binCount, double min, double max, double cutOffSigma)
    {
      _binCount = binCount;
      _minX = min;
      _maxX = max;
      _cutOffSigma = cutOffSigma;

      _binndedArray = new double[_binCount];
    }

    /// <summary>
    /// Walks outward from the bin nearest the kernel centre: downward including that bin, then
    /// upward from the next one. Each side stops at the array edge or at the first bin whose
    /// density falls below the kernel's density at _cutOffSigma standard deviations. A centre that
    /// maps outside the grid adds nothing.
    /// </summary>
    public void BinKernel(IKernel kernel, double intensity = 1)
    {
      double min = kernel.GetCutoff(_cutOffSigma);

      int index = GetIndex(kernel.Center);

      for (int i = index; i >= 0 && i < _binndedArray.Length;)
      {
        var x = GetXFromIndex(i);
        double y = kernel.Density(x);
        if (y < min) break;
        Tools.Utility.AtomicDoubleAdd(ref _binndedArray[i--], y * intensity);
      }
      
      for (int i = index + 1; i >= 0 && i < _binndedArray.Length;)
      {
        var x = GetXFromIndex(i);
        double y = kernel.Density(x);
        if (y < min) break;
        Tools.Utility.AtomicDoubleAdd(ref _binndedArray[i++], y * intensity);
      }
    }

    public double[] GetXValues()
    {
      double[] xValues = new double[_binCount];

      for (int i = 0; i < _binCount; i++)
      {
        xValues[i] = GetXFromIndex(i);
      }

      return xValues;
    }

    public double[] GetYValues()
    {
      // Returns the accumulation array itself, so later BinKernel calls change what the caller
      // holds.
      return _binndedArray;
    }
  }

  public class FixedSampleRateBinner : BinnerBase
  {
    private readonly double _sampleRate;

    /// <summary>
    /// For example, sampleRate 0.5 over 10 to 20 gives 20 bins at 10, 10.5 … 19.5, and x 12.3 maps
    /// to index round(4.6) = 5.
    /// </summary>
    public FixedSampleRateBinner(double sampleRate, double min, double max, double cutOffSigma) : base(
      (int) Math.Round((max - min) / sampleRate), min, max, cutOffSigma)
    {
      _sampleRate = sampleRate;
    }

    protected override int GetIndex(double x)
    {
      return (int) Math.Round((x - _minX) / _sampleRate);
    }

    protected override double GetXFromIndex(int index)
    {
      return index * _sampleRate + _minX;
    }
  }

  public class PPMBinner : BinnerBase
  {
    private readonly double _ppm;
    private readonly double _logMinX;

    /// <summary>
    /// For example, 10 ppm over 500 to 1000 gives round(ln 2 / 1e-5) = 69315 bins, with bin i at
    /// 500·exp(i·1e-5).
    /// </summary>
    public PPMBinner(double ppm, double min, double max, double cutOffSigma) : base(
      (int) Math.Round((Math.Log(max) - Math.Log(min)) / (ppm * 1e-6)),
      min, max, cutOffSigma)
    {
      _ppm = ppm * 1e-6;
      _logMinX = Math.Log(_minX);
    }

    protected override int GetIndex(double x)
    {
      return (int) Math.Round((Math.Log(x) - _logMinX) / _ppm, 0);
    }

    protected override double GetXFromIndex(int index)
    {
      return Math.Exp(index * _ppm + _logMinX);
    }
  }
}
