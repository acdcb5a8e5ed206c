/*
 * Holds centroided spectra as parallel m/z, intensity and resolution arrays and produces the full
 * per-peak data of m/z, intensity, baseline, noise and resolution. CentroidSpectrum derives
 * baseline and noise from its sampled noise curve on request, while FullCentroidSpectrum carries
 * them precomputed. CentroidSpectrumFullData is the plain holder both return. Arrays are kept by
 * reference, not copied.
 */
using System;
using TopDownProteomics;
using TopDownProteomics.Chemistry;
using TopDownProteomics.MassSpectrometry;
using TopDown.Tools;

namespace TopDown.MassSpectrometry
{
  [Serializable]
  public class CentroidSpectrum : ICentroidSpectrum
  {
    protected readonly double[] Intensity;
    protected readonly double[] Mz;
    protected readonly double[] Resolution;

    public CentroidSpectrum(double[] mz, double[] intensity, double[] resolution, ISampledNoise? sampledNoise = null)
    {
      Mz = mz;
      Intensity = intensity;
      Resolution = resolution;

      // Without explicit bounds, the scan range is the first and last m/z, read from Mz, which
      // must already be assigned; an empty spectrum gives 0 for both.
      ScanRangeLow = FirstMz;
      ScanRangeHigh = LastMz;

      SampledNoise = sampledNoise;
    }

    public CentroidSpectrum(double[] mz, double[] intensity, double[] resolution, double scanRangeLow,
      double scanRangeHigh,
      ISampledNoise? sampledNoise = null)
    {
      Mz = mz;
      Intensity = intensity;
      Resolution = resolution;

      ScanRangeLow = scanRangeLow;
      ScanRangeHigh = scanRangeHigh;

      SampledNoise = sampledNoise;
    }
    public double FirstMz
    {
      get
      {
        if (Mz.Length != 0) return Mz[0];
        return 0;
      }
    }

    public double LastMz
    {
      get
      {
        if (Mz.Length != 0) return Mz[Mz.Length - 1];
        return 0;
      }
    }
    public ISampledNoise? SampledNoise { get; }

    public int Length => Mz.Length;

    public double ScanRangeLow { get; }

    public double ScanRangeHigh { get; }

    public virtual ICentroidSpectrumFullData GetFullCentroidData()
    {
      double[] noise = new double[Length];
      double[] baseline = new double[Length];

      if (SampledNoise != null)
      {
        if (SampledNoise.Length > 0)
        {
          double[] noiseX = SampledNoise.GetMz();
          double[] noiseY = SampledNoise.GetIntensity();

          double[] noiseBaseline = SampledNoise.GetBaseline();

          int index = 0;

          // The noise index only moves forward, so both Mz and the noise m/z values must be
          // ascending. For example, peaks 100, 250 and 600 against noise samples at 200, 300 and
          // 500 use the 200–300 segment for 100 and 250, extending that line below 200. The peak
          // at 600 takes the last sample's values.
          for (int i = 0; i < Mz.Length; i++)
          {
            while (index < noiseX.Length - 1 && noiseX[index + 1] < Mz[i])
            {
              index++;
            }

            // Past the last noise sample, or with a single sample, the last sample's values are
            // used as they are rather than extended.
            if (index == noiseX.Length - 1)
            {
              noise[i] = noiseY[index];
              baseline[i] = noiseBaseline[index];
            }
            else
            {
              noise[i] = MathUtility.LinearInterpolationToFindY(Mz[i], noiseX[index], noiseY[index],
                noiseX[index + 1], noiseY[index + 1]);

              baseline[i] = MathUtility.LinearInterpolationToFindY(Mz[i], noiseX[index], noiseBaseline[index],
                noiseX[index + 1], noiseBaseline[index + 1]);
            }
          }
        }
      }

      double[] resolution = Resolution;

      // A missing resolution array becomes zeros; without sampled noise, noise and baseline also
      // stay zero.
      if (resolution == null)
      {
        resolution = new double[Length];
      }

      return new CentroidSpectrumFullData(Mz, Intensity, baseline, noise, resolution);
    }

    public double[] GetMz()
    {
      return Mz;
    }

    public double[] GetIntensity()
    {
      return Intensity;
    }
    
    public double[] GetResolution()
    {
      return Resolution;
    }
  }

  public class CentroidSpectrumFullData : ICentroidSpectrumFullData
  {
    public CentroidSpectrumFullData(double[] mz, double[] intensity, double[] baseline, double[] noise,
      double[] resolution)
    {
      Mz = mz;
      Intensity = intensity;
      Baseline = baseline;
      Noise = noise;
      Resolution = resolution;
    }

    public int Length => Mz?.Length ?? 0;

    public double FirstMz => Mz?[0] ?? 0;

    /// <summary>
    /// A null m/z array gives length 0, first m/z 0 and last m/z double.MaxValue.
    /// </summary>
    public double LastMz => Mz?[Length-1] ?? double.MaxValue;

    public double[] GetMz()
    {
      return Mz;
    }

    public double[] GetIntensity()
    {
      return Intensity;
    }

    public double[] Mz { get; }

    public double[] Intensity { get; }

    public double[] Baseline { get; }

    public double[] Noise { get; }

    public double[] Resolution { get; }
  }

  [Serializable]
  public class FullCentroidSpectrum : CentroidSpectrum
  {
    public FullCentroidSpectrum(double[] mz, double[] intensity, double[] noise, double[] baseline, double[] resolution,
      ISampledNoise? sampledNoise = null)
      : base(mz, intensity, resolution, sampledNoise)
    {
      Noise = noise;
      Baseline = baseline;
    }

    public double[] Noise { get; }

    public double[] Baseline { get; }

    public override ICentroidSpectrumFullData GetFullCentroidData()
    {
      // Unlike the base class, a null resolution fails here instead of becoming zeros, and the
      // stored noise and baseline are returned without consulting the sampled noise.
      if (Resolution == null) throw new TopDownException("Resolution array must not be null.");
      return new CentroidSpectrumFullData(Mz, Intensity, Baseline, Noise, Resolution);
    }
  }
}
