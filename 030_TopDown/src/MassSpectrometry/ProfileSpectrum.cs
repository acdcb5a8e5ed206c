/*
 * Holds a profile spectrum as parallel m/z and intensity arrays, kept by reference, together with
 * a scan range and optional sampled noise.
 */
using System;
using TopDownProteomics;
using TopDownProteomics.Chemistry;
using TopDownProteomics.MassSpectrometry;
using TopDown.Tools;

namespace TopDown.MassSpectrometry
{
  [Serializable]
  public class ProfileSpectrum : IProfileSpectrum
  {
    private readonly double[] _intensity;
    private readonly double[] _mz;

    public ProfileSpectrum(double[] mz, double[] intensity, ISampledNoise? sampledNoise = null)
    {
      _mz = mz;
      _intensity = intensity;

      // Without explicit bounds, the scan range runs from the first to the last m/z, so it must be
      // set after _mz is assigned; an empty array gives 0 to 0.
      ScanRangeLow = FirstMz;
      ScanRangeHigh = LastMz;

      SampledNoise = sampledNoise;
    }

    public ProfileSpectrum(double[] mz, double[] intensity, double scanRangeLow, double scanRangeHigh,
      ISampledNoise? sampledNoise = null)
    {
      _mz = mz;
      _intensity = intensity;

      ScanRangeLow = scanRangeLow;
      ScanRangeHigh = scanRangeHigh;

      SampledNoise = sampledNoise;
    }

    public double FirstMz
    {
      get
      {
        if (_mz.Length != 0) return _mz[0];
        return 0;
      }
    }

    public double LastMz
    {
      get
      {
        if (_mz.Length != 0) return _mz[_mz.Length - 1];
        return 0;
      }
    }

    public double ScanRangeLow { get; }

    public double ScanRangeHigh { get; }

    public double[] GetMz()
    {
      return _mz;
    }

    public double[] GetIntensity()
    {
      return _intensity;
    }

    public ISampledNoise? SampledNoise { get; }

    /// <summary>
    /// Length counts m/z points only; the intensity array is expected to be as long.
    /// </summary>
    public int Length => _mz.Length;
  }
}
