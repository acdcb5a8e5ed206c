namespace TopDown.InstrumentData
{
    /// <summary>
    /// The precursor of a scan: the isolated m/z, the scan it was isolated from and how it was
    /// fragmented.
    /// </summary>
    public class ScanPrecursor : IScanPrecursor
    {
        public int ChargeState { get; set; }

        public double CollisionEnergy { get; set; }

        public string FragmentationMethodId { get; set; }

        public double IsolationWindowLowerOffset { get; set; }

        public double IsolationWindowUpperOffset { get; set; }

        public double Mz { get; set; }

        public double ReactionTime { get; set; }

        public int ScanNumber { get; set; }
    }
}
