/*
 * Describes a precursor observed in a scan. Only the fragmentation method is required at
 * construction; target and monoisotopic m/z, charge, isolation offsets, collision energy and
 * reaction time are set later.
 */
namespace TopDown.SpectralProcessing;

public class ScanPrecursor : IScanPrecursor
{
    public ScanPrecursor(string fragmentationMethodId)
    {
        this.FragmentationMethodId = fragmentationMethodId;
    }

    public double TargetMz { get; set; }

    public double MonoisotopicMz { get; set; }

    public int Charge { get; set; }

    public double IsolationWindowLowerOffset { get; set; }

    public double IsolationWindowUpperOffset { get; set; }

    public string FragmentationMethodId { get; set; }

    public double? CollisionEnergy { get; set; }

    public double? ReactionTime { get; set; }
}
