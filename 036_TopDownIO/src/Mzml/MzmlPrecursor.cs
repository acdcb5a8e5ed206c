/*
 * Mutable record of one precursor's scan, m/z, charge, intensity, isolation window offsets and
 * fragmentation settings, with no validation and no defaults beyond the language's.
 */
namespace TopDown.IO.Mzml
{
    public class MzmlPrecursor
    {
        public int ScanNumber { get; set; }
        public double Mz { get; set; }
        public int ChargeState { get; set; }
        public double PeakIntensity { get; set; }
        public double IsolationWindowLowerOffset { get; set; }
        public double IsolationWindowUpperOffset { get; set; }
        public string FragmentationMethodId { get; set; }
        public double CollisionEnergy { get; set; }
    }
}
