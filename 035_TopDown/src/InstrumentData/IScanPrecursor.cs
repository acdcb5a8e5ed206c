/*
 * Describes a precursor of a scan: its m/z, charge, scan number, isolation window offsets and
 * fragmentation settings, all of them settable.
 */
namespace TopDown.InstrumentData
{
    public interface IScanPrecursor
    {
        int ChargeState { get; set; }
        double CollisionEnergy { get; set; }
        string FragmentationMethodId { get; set; }
        double IsolationWindowLowerOffset { get; set; }
        double IsolationWindowUpperOffset { get; set; }
        double Mz { get; set; }
        double ReactionTime { get; set; }
        int ScanNumber { get; set; }
        
    }
}
