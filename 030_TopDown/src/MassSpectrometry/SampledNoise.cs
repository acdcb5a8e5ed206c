using System;

namespace TopDown.MassSpectrometry
{
  /// <summary>
  /// Noise sampled at a few m/z points of a scan: the noise level and the baseline at each point.
  /// The arrays are kept as given; mz is taken to be sorted ascending.
  /// </summary>
  [Serializable]
  public class SampledNoise : ISampledNoise
  {
    private readonly double[] _mz;
    private readonly double[] _noise;
    private readonly double[] _baseline;

    public SampledNoise(double[] mz, double[] noise, double[] baseline)
    {
      _mz = mz;
      _noise = noise;
      _baseline = baseline;
    }

    public int Length => _mz.Length;

    public double FirstMz => _mz.Length != 0 ? _mz[0] : 0;

    public double LastMz => _mz.Length != 0 ? _mz[_mz.Length - 1] : 0;

    public double[] GetMz() => _mz;

    /// <summary>
    /// The noise level at each sampled point.
    /// </summary>
    public double[] GetIntensity() => _noise;

    public double[] GetBaseline() => _baseline;
  }
}
