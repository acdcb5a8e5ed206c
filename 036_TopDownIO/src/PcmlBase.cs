/*
 * Defines enums for whether a modification is fixed or variable, and whether intensities are
 * absolute or relative.
 */
namespace TopDown.IO
{
  public enum PcmlModificationType
  {
    Fixed,
    Variable
  }

  public enum PcmlIntensityScale
  {
    Absolute,
    Relative
  }
}
