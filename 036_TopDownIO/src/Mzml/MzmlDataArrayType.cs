/*
 * Lists the kinds of mzML data arrays; Unknown comes first, so it is the enum's default (zero)
 * value.
 */
namespace TopDown.IO.Mzml
{
  public enum MzmlDataArrayType
  {
    Unknown,
    Mz,
    Intensity,
    Noise,
    Baseline,
    Resolution,
    NoiseMz,
    NoiseIntensity,
    NoiseBaseline
  }
}
