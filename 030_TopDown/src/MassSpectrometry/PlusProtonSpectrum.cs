/*
 * Produces proton-shifted views of spectra. Create picks the view by the original's type, and
 * CreateHelper copies the m/z values and sampled-noise m/z shifted by the proton mass. All other
 * data is read through the original on each call. Centroid originals get the nested centroid view,
 * which also passes through resolution and full data.
 */
using System;
using System.Linq;
using TopDownProteomics;
using TopDownProteomics.MassSpectrometry;

namespace TopDown.MassSpectrometry
{
  /// <summary>
  /// A view of a spectrum with every m/z raised by one proton mass, first and last m/z included;
  /// intensity, length and scan range come from the original unshifted.
  /// </summary>
  [Serializable]
  public class PlusProtonSpectrum : IProfileSpectrum
  {
    private const double ProtonMass = 1.007276466;
    private readonly IMzSpectrum _original;
    private readonly double[] _mz;
    private readonly ISampledNoise _sampledNoise;

    protected PlusProtonSpectrum(IMzSpectrum original, double[] mz, ISampledNoise sampledNoise)
    {
      _original = original;
      _mz = mz;
      _sampledNoise = sampledNoise;
    }

    public static IMzSpectrum Create(IMzSpectrum original)
    {
      // The profile check comes first, so an original that is both profile and centroid gets the
      // profile view. Any other spectrum type still gets a PlusProtonSpectrum, which presents
      // itself as a profile spectrum.
      if(original is IProfileSpectrum profile) return Create(profile);
      if(original is ICentroidSpectrum centroid) return Create(centroid);

      var helper = CreateHelper(original);
      
      return new PlusProtonSpectrum(original, helper.Item1, helper.Item2);
    }

    public static IProfileSpectrum Create(IProfileSpectrum original)
    {
      var helper = CreateHelper(original);
      return new PlusProtonSpectrum(original, helper.Item1, helper.Item2);
    }

    public static ICentroidSpectrum Create(ICentroidSpectrum original)
    {
      var helper = CreateHelper(original);
      return new PlusProtonCentroidSpectrum(original, helper.Item1, helper.Item2);
    }

    private static (double[] Mz, ISampledNoise? SampledNoise) CreateHelper(IMzSpectrum original)
    {
      // The shifted m/z array is built once here, so later changes to the original's m/z are not
      // seen, while intensity is read from the original on each call.
      var mz = original.GetMz().Select(m => m + ProtonMass).ToArray();
      
      ISampledNoise? sampledNoise = null;
      // The noise curve gets the same shift on its m/z, so SampledNoise lines up with GetMz; its
      // intensity and baseline arrays are passed on unchanged.
      if(original.SampledNoise != null)
        sampledNoise = new SampledNoise(original.SampledNoise.GetMz().Select(m => m + ProtonMass).ToArray(),
        original.SampledNoise.GetIntensity(), original.SampledNoise.GetBaseline());

      return (mz, sampledNoise);
    }

    public double FirstMz => _original.FirstMz + ProtonMass;

    public double LastMz => _original.LastMz + ProtonMass;

    public ISampledNoise? SampledNoise => _sampledNoise;

    public int Length => _original.Length;

    public double ScanRangeLow => _original.ScanRangeLow;

    public double ScanRangeHigh => _original.ScanRangeHigh;

    public double[] GetIntensity()
    {
      return _original.GetIntensity();
    }

    public double[] GetMz()
    {
      return _mz;
    }


    [Serializable]
    private class PlusProtonCentroidSpectrum : PlusProtonSpectrum, ICentroidSpectrum
    {
      private readonly ICentroidSpectrum _originalCentroid;
      public PlusProtonCentroidSpectrum(ICentroidSpectrum original, double[] mz, ISampledNoise sampledNoise) : base(original, mz, sampledNoise)
      {
        _originalCentroid = original;
      }
      public double[] GetResolution()
      {
        return _originalCentroid.GetResolution();
      }

      /// <summary>
      /// The original's full data with its m/z values shifted as in GetMz; intensity, baseline, noise
      /// and resolution are the original's.
      /// </summary>
      public ICentroidSpectrumFullData GetFullCentroidData()
      {
        var full = _originalCentroid.GetFullCentroidData();
        return new CentroidSpectrumFullData(_mz, full.Intensity, full.Baseline, full.Noise, full.Resolution);
      }
    }
  }
}
